using UnityEngine;

public class FoodUpgrade : MonoBehaviour
{
    public string upgradeName;
    public string description;
    public GameObject selectedFrame;
    public GameObject food;

    void OnMouseDown()
    {
        // Clicking the card selects it, or closes the panel when it is selected already.
        GameManager.ActiveFood = this;
    }

    public void SetSelected(bool state)
    {
        selectedFrame.SetActive(state);
    }

    public void Buy()
    {
        GameManager.PlayCardClick();
    }

    public GameObject GetFood()
    {
        return food;
    }
}
