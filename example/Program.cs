// The start: plays one run of the game through the host, printing what the screen shows after
// each step, then starts the game a second time on the save that the first run wrote.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main()
    {
        // The save folder is emptied first, so the first start begins fresh and the second reads
        // only what the first wrote.
        string saveFolder = Path.Combine(Directory.GetCurrentDirectory(), "save");
        if (Directory.Exists(saveFolder))
        {
            Directory.Delete(saveFolder, true);
        }
        Console.WriteLine("Save folder (fresh): " + saveFolder);
        // TearDown after each start clears the first game's objects, time and input before the
        // second one begins.
        for (int start = 1; start <= 2; start++)
        {
            Console.WriteLine();
            Console.WriteLine("=== Start " + start + " ===");
            Play(saveFolder);
            GameHost.TearDown();
        }
    }

    static void Play(string saveFolder)
    {
        GameManager game = GameHost.Start(saveFolder);
        Show("Start menu", "progress " + string.Join(" ", Object.FindObjectsOfType<ProgressChecker>().Select(p => p.progressText.text)),
            "delete save shown: " + game.deleteButton.activeSelf, game.masterVolText.text, game.sensitivityText.text);

        GameManager.NewLevel(0);
        game.PlayIntro();
        // waited is how long the skip button took to show, at most Until's default of 30 s.
        float waited = GameHost.Until(() => game.skipButton.activeSelf);
        Show("Level 1 intro", "skip button after " + waited.ToString("0.0") + " s");

        game.Skip();
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        Show("Skip", "cash " + game.cashText.text, "shots " + game.numPoopsText.text);

        FoodUpgrade burger = Object.FindObjectsOfType<FoodUpgrade>().First(f => f.upgradeName == "Burger");
        // SendMessage reaches the private OnMouseDown, as a click on the card would, and makes
        // Burger the active food.
        burger.gameObject.SendMessage("OnMouseDown", null);
        Show("Select Burger", game.activeFoodText.text + ": " + game.foodDescriptionText.text, "buy shown: " + game.buyButton.activeSelf);
        game.Buy();
        GameHost.Frames(1);
        Transform hand = Object.FindObjectOfType<Player>().hand;
        // An open food panel after Buy is read as nothing bought; otherwise each renderer whose
        // parent is the hand names an eaten food.
        Show("Buy", game.foodPanel.activeSelf ? "nothing bought" : "the player eats: " + string.Join(", ", Object.FindObjectsOfType<MeshRenderer>().Where(r => r.transform.parent == hand).Select(r => r.gameObject.name)),
            "cash " + game.cashText.text, "shots " + game.numPoopsText.text);

        game.GoPoop();
        GameHost.Frames(1);
        Object.FindObjectOfType<PowerBar>().SetPower(5);
        // Space is down in this one frame only, after the power was set in the frame before.
        GameHost.Frames(1, KeyCode.Space);
        Poop2 poop = Object.FindObjectOfType<Poop2>();
        Show("GoPoop, power 5, Space", GameHost.Scene, "shots " + game.numPoopsText.text, "jump text " + game.jumpText.text,
            "launch speed " + poop.mainBody.velocity.magnitude.ToString("0.0"));

        GameHost.Seconds(1);
        Show("Flight", "poop at " + Format(poop.transform.position), "integrity " + game.integrityText.text);

        Person2 person = Object.FindObjectOfType<Person2>();
        GameObject splat = GameManager.CreateDecal(person.transform.position, Quaternion.identity, new Vector3(2, 0.5f, 2));
        // The splat is placed on the person and given the Body child's collider, as if the person
        // had walked into it.
        splat.SendMessage("OnTriggerEnter", person.GetComponentInChildren<BoxCollider>());
        GameHost.Frames(1);
        Show("A person walks into a splat", Object.FindObjectOfType<FloatingText>().GetComponent<TextMeshProUGUI>().text, "pending " + game.accumText.text,
            game.multiplierText.text, "person down: " + person.isRagDoll);

        // One second with no further hit, for the combo to run out.
        GameHost.Seconds(1);
        Show("The combo runs out", "score " + game.scoreText.text, game.multiplierText.text);

        // As the level's dinner table would, once the family is hit.
        GameManager.CompleteObjective("lvl1-familydinner");
        GameHost.Seconds(0.5f);
        Objective popup = Object.FindObjectOfType<Objective>();
        Show("Objective", popup == null ? "no popup: saved before" : "popup " + popup.description.text, "time scale " + Time.timeScale.ToString("0.00"));

        // R is down for one frame; frames then run until the upgrade scene is active again.
        GameHost.Frames(1, KeyCode.R);
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        Show("R", GameHost.Scene, "score " + game.scoreText.text, "cash " + game.cashText.text);

        game.Finish();
        GameHost.Until(() => GameHost.Scene == "StartMenu");
        StartMenu menu = Object.FindObjectOfType<StartMenu>();
        // The saved goals are read back from the save file, not taken from the running game.
        Show("Finish", "score " + menu.scoreText.text, "best " + menu.highScoreText.text, "new best: " + menu.newHighScoreObject.activeSelf,
            "saved goals: " + string.Join(", ", Savefile.Load().achievementList));

        game.Quit();
        // QuitRequested is set by GameHost's Application.quitting handler.
        Show("Quit", "the loop ends: " + GameHost.QuitRequested);
    }

    static void Show(string step, params string[] screen)
    {
        // The step name is padded to 30 characters, then the readings follow, joined by " | ".
        Console.WriteLine(step.PadRight(30) + string.Join(" | ", screen));
    }

    static string Format(Vector3 v)
    {
        // One decimal per axis, such as (3.0, 0.0, 12.0).
        return "(" + v.x.ToString("0.0") + ", " + v.y.ToString("0.0") + ", " + v.z.ToString("0.0") + ")";
    }
}
