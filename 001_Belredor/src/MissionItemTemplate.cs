/*
 * Fills one mission row from a MissionAchievement: the reward count, one badge for event or
 * difficulty, the progress text and bar, a time-limit label and a clear icon. Init must be called
 * before the row is shown. After that, Update lowers the stored remaining time each frame and
 * rewrites the label through LimitConversion until the time reaches zero.
 */
using UnityEngine;
using Torteza;

public class MissionItemTemplate : MonoBehaviour
{
    [SerializeField]
    private GameObject ItemIcon;

    [SerializeField]
    private UILabel ItemPoint;

    [SerializeField]
    private GameObject MittionTypeEvent;

    [SerializeField]
    private GameObject MittionTypeEasy;

    [SerializeField]
    private GameObject MittionTypeNomal;

    [SerializeField]
    private GameObject MittionTypeHard;

    [SerializeField]
    private UILabel Details;

    [SerializeField]
    private UILabel Conditions;

    [SerializeField]
    private UILabel RewardPoint;

    [SerializeField]
    private UISlider RewardBar;

    [SerializeField]
    private UILabel TimeLimit;

    [SerializeField]
    private GameObject ClearIcon;

    private MissionList_.MissionAchievement myMission = new MissionList_.MissionAchievement();
    /// <summary>
    /// Remaining seconds as a float so that Time.deltaTime can be subtracted each frame; zero or
    /// less stops the countdown in Update.
    /// </summary>
    private float nowLimitTime;

    public void Init(MissionList_.MissionAchievement Mission)
    {
        myMission = Mission;
        ItemPoint.text = "×" + myMission.rewardCnt.ToString();
        // Any event id of 1 or more shows the event badge, whatever the level.
        if (myMission.eventID >= 1)
        {
            MittionTypeEvent.SetActive(true);
            MittionTypeEasy.SetActive(false);
            MittionTypeNomal.SetActive(false);
            MittionTypeHard.SetActive(false);
        }
        else
        {
            // Level 1 shows MittionTypeEasy and level 2 MittionTypeNomal; any other level,
            // including 0 or a negative value, falls through to MittionTypeHard.
            if ( myMission.level == 1 )
            {
                MittionTypeEvent.SetActive(false);
                MittionTypeEasy.SetActive(true);
                MittionTypeNomal.SetActive(false);
                MittionTypeHard.SetActive(false);
            }
            else if ( myMission.level == 2 )
            {
                MittionTypeEvent.SetActive(false);
                MittionTypeEasy.SetActive(false);
                MittionTypeNomal.SetActive(true);
                MittionTypeHard.SetActive(false);
            }
            else
            {
                MittionTypeEvent.SetActive(false);
                MittionTypeEasy.SetActive(false);
                MittionTypeNomal.SetActive(false);
                MittionTypeHard.SetActive(true);
            }
        }
        if(myMission.isClear == 0)
        {
            RewardPoint.text = myMission.cnt.ToString() + "/" + myMission.clearCnt.ToString();
            // Example: cnt 3 and clearCnt 5 give "3/5" and a bar value of 0.6. A clearCnt of 0
            // yields infinity or NaN from the float division rather than an exception.
            RewardBar.value = (float)myMission.cnt / (float)myMission.clearCnt;
            // A negative receivableSeconds means no limit: the label is blank and the countdown
            // stays off.
            if ( myMission.receivableSeconds >= 0 )
            {
                nowLimitTime = (float)myMission.receivableSeconds;
                TimeLimit.text = LimitConversion((int)nowLimitTime);
            }
            else
            {
                nowLimitTime = 0.0f;
                TimeLimit.text = string.Empty;
            }
            ClearIcon.SetActive(false);
        }
        else
        {
            // Cleared missions show no time limit and do not count down.
            nowLimitTime = 0.0f;
            TimeLimit.text = string.Empty;
            ClearIcon.SetActive(true);
        }
    }

    private string LimitConversion(int receivableSeconds)
    {
        // Minutes within the hour. Example: 3725 s gives 62 minutes, shown as 2.
        int minute = (receivableSeconds / 60);
        if (minute >= 60)
        {
            minute = minute % 60;
        }

        // Hours within the day. Example: 3725 s gives 1 hour; 90061 s gives 25, shown as 1.
        int hour = (receivableSeconds / (60 * 60));
        if (hour >= 24)
        {
            hour = hour % 24;
        }

        // Days are not capped.
        int day = (receivableSeconds / (60 * 60 * 24));
        // From 1 to 59 seconds all three units are zero. The minute is raised to 1 so the label
        // reads あと1分 rather than あと0分.
        if( ( receivableSeconds >= 1) && ( receivableSeconds <= 59) &&
            ( minute == 0 ) && ( hour == 0 ) && ( day == 0 ) )
        {
            minute = 1;
        }
        
        string LimitStr = string.Empty;

        // Units that are zero are left out. Example: 90061 s gives 1日1時1分; 3600 s gives only 1時.
        if (day > 0)
        {
            LimitStr = LimitStr + day.ToString() + "日";
        }

        if (hour > 0)
        {
            LimitStr = LimitStr + hour.ToString() + "時";
        }

        if (minute > 0)
        {
            LimitStr = LimitStr + minute.ToString() + "分";
        }

        // Only 0 or negative seconds reach here, and they show あと0分.
        if (LimitStr == string.Empty)
        {
            LimitStr = "0分";
        }

        return ("あと" + LimitStr);
    }

    void Update()
    {
        // The float is cast to int, which truncates toward zero. The last frame that crosses zero
        // writes LimitConversion(0), so the label ends as あと0分 and stops changing.
        if (nowLimitTime > 0.0f)
        {
            nowLimitTime -= Time.deltaTime;
            TimeLimit.text = LimitConversion((int)nowLimitTime);
        }
    }
}
