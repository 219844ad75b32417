/*
 * Reveals a list of level Animators one at a time every 0.2 seconds, setting "Activate" on in list
 * order or off in reverse. SetState picks the direction and starting index and starts the timer,
 * Update moves id one step per tick, and GetID records the picked level so the reverse pass leaves
 * it active.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestMenu : MonoBehaviour
{
    public List<Animator> levels;
    public bool startTimer;
    public bool showLevels;
    public bool levelSelected;
    public int whichLevelSelected;
    public int id;
    private float timer;
    private Animator anim;

    void Start()
    {
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if (startTimer)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                if (showLevels)
                {
                    timer = 0.2f;
                    levels[id].SetBool("Activate", true);
                    // id stops at the last index, so later ticks keep setting the last level.
                    if (id < levels.Count - 1)
                    {
                        id++;
                    }
                }
                else
                {
                    timer = 0.2f;


                    if (!levelSelected)
                    {
                        levels[id].SetBool("Activate", false);
                    }
                    else
                    {
                        // The selected level keeps its "Activate" flag while the others are turned
                        // off.
                        if (id != whichLevelSelected)
                        {
                            levels[id].SetBool("Activate", false);
                        }
                    }
                    if (id > 0)
                    {
                        id--;
                    }
                    if (!levelSelected)
                    {
                        // Needs at least three levels; the play menu is triggered once the third
                        // level is heading to "Invisible".
                        if (levels[2].GetNextAnimatorStateInfo(0).IsName("Invisible"))
                        {
                            anim.SetTrigger("ShowPlayMenu");
                        }
                    }
                }
            }
        }
    }

    public void GetID(Animator levelAnimator)
	{
        for (int i = 0; i < levels.Count; i++)
        {
            // An animator not in the list leaves whichLevelSelected unchanged.
            if (levelAnimator == levels[i])
			{
				whichLevelSelected = i;
			}
        }
	}

    public void SetState(int state)
    {
        anim.SetInteger("State", state);
        if (state == 0)
        {
            timer = 0;
            showLevels = false;
            id = levels.Count - 1;
        }

        if (state == 1)
        {
            // State 1 waits one second before the first level shows; states 0 and 2 start at once
            // from the last index.
            timer = 1;
            showLevels = true;
            id = 0;
        }

        if (state == 2)
		{
			timer = 0;
			showLevels = false;
			id = levels.Count - 1;
            levelSelected = true;
		}

        // Any state value starts the timer, and nothing here stops it again.
        startTimer = true;
    }
}
