using UnityEngine;

public class Person2 : MonoBehaviour
{
    public PersonType personType;
    public bool isRagDoll;

    public void HitByPoop(bool ragDoll)
    {
        AudioSource voice = GetComponent<AudioSource>();
        voice.clip = GameManager.GetScream(personType);
        voice.Play();

        if (ragDoll)
        {
            // The animator lets go, so the body falls as a ragdoll.
            isRagDoll = true;
            GetComponent<Animator>().enabled = false;
        }
    }
}
