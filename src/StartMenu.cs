using TMPro;
using UnityEngine;

public class StartMenu : MonoBehaviour
{
    public GameObject scorePanel;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI highScoreText;
    public GameObject newHighScoreObject;

    /// <summary>
    /// Shows the finished run's score beside the level's best; a better score is saved as the
    /// new best and marked.
    /// </summary>
    public void LoadScoreScreen()
    {
        scorePanel.SetActive(true);
        scoreText.text = GameManager.GetScore().ToString("n0");
        newHighScoreObject.SetActive(GameManager.SaveHighScore());
        highScoreText.text = GameManager.GetHighScore().ToString("n0");
    }
}
