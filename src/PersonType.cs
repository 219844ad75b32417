/// <summary>
/// The kinds of person; Person2 hands its kind to GameManager.GetScream.
/// </summary>
public enum PersonType
{
    MALE,
    FEMALE,
    BUFF_MALE,
    BUFF_FEMALE,
    KID,
    NERD
}
