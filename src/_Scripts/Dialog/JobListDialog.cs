/*
 * Shows the player's open jobs as a vertical list of cloned template blocks and lets the player
 * accept one. Each time the dialog opens, expired jobs are checked and the list is rebuilt from
 * GameData. The list is rebuilt by clearing the display panel and starting one delayed coroutine
 * per job, which fills the block and grows the panel's height. Clicking a block reads the job
 * index stored on it, asks for confirmation, and on acceptance hands the job to GameData, removes
 * it and redraws the list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class JobListDialog : MyDialog
{
    public JobListDialog()
    {

    }

    protected override void Awake()
    {
        base.Awake();

        // The template only serves as the source for clones, so it is hidden here and each clone
        // is switched on in _createBlock.
        templateBlock.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();

        string title = MyUtils.getString("S_JOB_LIST_DLG_TITLE");
        MyUtils.changeText(lblTitle, title);
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
    {
        if ( base.show(mode, bPlaySoundEffect) )
        {
            // Expired jobs are handled before the list is read, so the blocks built next reflect
            // the current job set.
            GameData.instance.checkExpiredJobs(1);

            // Blocks appear staggered 0.1 seconds apart, so the fifth block (index 4) is created
            // after 0.4 seconds.
            updateBlocks(false, 0.1f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The job chosen by a click is held between doClickBlock and confirmedProcess, which runs
    /// later through the confirm dialog's callback.
    /// </summary>
    private Job selectedJob = null;
    private GameObject selectedBlock = null;

    /// <summary>
    /// The job list is cached so clicks and timer refreshes can map a block's index back to its
    /// job, and total marks which coroutine builds the last block.
    /// </summary>
    private List<Job> jobs;
    private int total;

    /// <summary>
    /// Clears the panel, then schedules one block per job with a delay of index times interval. A
    /// null job list leaves the panel empty, while an empty list shows a single centered no-data
    /// label.
    /// </summary>
    public void updateBlocks(bool bProcessEffect = false, float interval = 0)
    {
        int index = 0;

        MyUtils.removeAllChildren(displayPanel);

        jobs = GameData.instance.getJobs();

        if ( jobs != null )
        {
            total = jobs.Count;

            if ( jobs.Count > 0 )
            {
                foreach ( Job job in jobs )
                {
                    float delay = index * interval;
                    createBlock(job, delay, index, bProcessEffect);

                    index++;
                }
            }
            else
            {
                // The label is centered in the panel's parent, because the panel itself has no
                // block height to measure yet.
                Vector2 areaSize = MyUtils.getBoundarySize(displayPanel.transform.parent);

                string str = MyUtils.getString("S_NO_DATA");
                GameObject obj = MyUtils.createTextGameObject(str, MyColor.textColor, 32, TextAnchor.MiddleCenter);
                obj.SetSize(new Vector2(400, 50));
                obj.transform.SetParent(displayPanel.transform);
                obj.transform.localPosition = new Vector2(areaSize.x / 2, -areaSize.y / 2);
            }
        }
    }

    private void didFinishUpdateBlocks()
    {

    }

    public void createBlock(Job job, float delay, int index, bool bProcessEffect = false)
    {
        StartCoroutine(_createBlock(job, delay, index, bProcessEffect));
    }

    IEnumerator _createBlock(Job job, float delay, int index, bool bProcessEffect = false)
    {
        yield return new WaitForSeconds(delay);

        float padding = 10;

        Vector2 blockSize = templateBlock.GetSize();

        float x = 0;
        // Blocks stack downward from the top, so with a 100-unit template and 10 padding, index 2
        // sits at y = -2 * 110 = -220.
        float y = index * -(blockSize.y + padding);

        GameObject block = Instantiate(templateBlock) as GameObject;
        block.name = "Job " + (index + 1);
        block.transform.SetParent(displayPanel.transform);
        block.transform.localScale = new Vector2(1, 1);
        block.transform.localPosition = new Vector2(x, y);

        RectTransform rt = block.GetComponent<RectTransform>();
        // Zeroing the horizontal offsets makes each clone stretch to the panel's full width,
        // whatever width the template had.
        rt.offsetMin = new Vector2(0, rt.offsetMin.y);
        rt.offsetMax = new Vector2(0, rt.offsetMax.y);

        block.SetActive(true);

        MyCustValue custVal = block.GetComponent<MyCustValue>();
        // The block's index is stored on it so doClickBlock can find the matching entry in jobs.
        custVal.num1 = index;

        Transform dataPanel = block.transform.Find("Data Panel");
        
        Transform imgPanel = dataPanel.transform.Find("Image Panel");
        MyUtils.removeAllChildren(imgPanel);
        GameObject imgobj = job.createTargetImage();
        imgobj.transform.SetParent(imgPanel);
        float imgSize = imgobj.GetWidth();
        // The image is offset by half its width on both axes so its top-left corner sits at the
        // panel's origin.
        imgobj.transform.localPosition = new Vector2(imgSize / 2, -imgSize / 2);
        
        // A quality badge is only drawn for item orders that ask for better than average quality.
        if (job.type == Job.Type.OrderItems && job.targetQuality > Item.Quality.Average )
        {
            GameObject iconQuality = GameManager.createQualityIcon(job.targetQuality);
            iconQuality.transform.SetParent(imgPanel);
            iconQuality.transform.localPosition = new Vector2(-12, 0);
            iconQuality.SetActive(true);
        }

        Transform numberObj = dataPanel.transform.Find("Number");
        MyUtils.changeText(numberObj, job.targetNumber.ToString());

        Transform msgObj = dataPanel.transform.Find("Message");
        MyUtils.changeText(msgObj, job.getMessage());


        updateRemainTime(job, block);

        Transform customerPanel = block.transform.Find("Customer Panel");
        Transform field = customerPanel.transform.Find("Field");
        string fieldMessage = MyUtils.getString("S_OFFEROR");
        MyUtils.changeText(field, fieldMessage);

        Sprite sprite = Monster.getHeadSpriteByType(job.characterType, job.characterStyle);
        Transform customerObj = customerPanel.transform.Find("Picture");
        MyUtils.changeSprite(customerObj, sprite);


        Transform rewardPanel = block.transform.Find("Reward Panel");
        field = rewardPanel.transform.Find("Field");
        string rewardMessage = MyUtils.getString("S_REWARD_2") + ":";
        MyUtils.changeText(field, rewardMessage);

        Transform gemNumberObj = rewardPanel.transform.Find("Gem Number");
        MyUtils.changeText(gemNumberObj, job.gems.ToString());

        Transform goldNumberObj = rewardPanel.transform.Find("Gold Number");
        MyUtils.changeText(goldNumberObj, job.money.ToString());

        if ( bProcessEffect )
        {
            SoundManager.play("generate_tavern_monster");
        }


        {
            // The panel height grows to cover the block just placed, e.g. y = -220 with a 100-unit
            // block gives 320. The panel is then reset to the top.
            float totalHeight = -block.transform.localPosition.y + blockSize.y;

            RectTransform dprt = displayPanel.GetComponent<RectTransform>();
            dprt.sizeDelta = new Vector2(dprt.sizeDelta.x, totalHeight);

            displayPanel.transform.localPosition = new Vector2(0, 0);
        }

        // Relies on the index, not on finish order. With equal delays the coroutines can complete
        // in any order.
        if ( index == total - 1 )
        {
            didFinishUpdateBlocks();
        }
    }

    /// <summary>
    /// Refreshes each block's countdown by pairing the panel's children with jobs in order. This
    /// assumes the child order matches the list order that updateBlocks created.
    /// </summary>
    void updateJobRemainTime()
    {
        if ( jobs != null )
        {
            int index = 0;
            foreach(Transform tr in displayPanel.transform)
            {
                Job job = jobs[index];

                updateRemainTime(job, tr.gameObject);

                index++;
            }
        }
    }
    
    void updateRemainTime(Job job, GameObject block)
    {
        // 남은 시간 
        {
            Transform remainTimePanel = block.transform.Find("Remain Time Panel");

            int remainTime = job.remainTime;

            // Time remaining 
            const int SECONDS_AN_HOUR = 3600;
            const int SECONDS_A_DAY = 86400;
            
            // Breaks the seconds into units, e.g. 90061 gives 1 day, then 3661 gives 1 hour, then
            // 61 gives 1 minute and 1 second.
            int days = remainTime / SECONDS_A_DAY;
            remainTime -= days * SECONDS_A_DAY;

            int hours = remainTime / SECONDS_AN_HOUR;
            remainTime -= hours * SECONDS_AN_HOUR;

            int mins = remainTime / 60;
            remainTime -= mins * 60;

            string remainText = string.Empty;
            
            // Only the largest nonzero unit is shown, so 90061 reads "1d", 3599 reads "59m" and 45
            // reads "45s".
            if ( days > 0 ) remainText = days + "d";
            else if ( hours > 0 ) remainText = hours + "h";
            else if ( mins > 0 ) remainText = mins + "m";
            else remainText = remainTime + "s";
            
            Transform remainTimeObj = remainTimePanel.transform.Find("Remain Time Value");
            MyUtils.changeText(remainTimeObj, remainText);
        }
    }

    public override void doClickBlock()
    {
        base.doClickBlock();

        // The clicked block is taken from the event system's current selection rather than from a
        // parameter.
        GameObject block = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if ( block != null )
        {
            this.selectedBlock = block;

            MyCustValue custBlock = block.GetComponent<MyCustValue>();
            if ( custBlock != null )
            {
                int index = custBlock.num1;
                // Indexes outside the current list are ignored silently, which can happen if the
                // list changed after the block was drawn.
                if ( index >= 0 && index < jobs.Count )
                {
                    selectedJob = (Job)jobs[index];
                    if ( selectedJob != null )
                    {
                        // 진짜 거래할 것인지 확인.
                        scene.confirm("S_CONFIRM_ACCEPT_JOB", confirmedProcess, cancelProcess);
                    }
                    else
                    {
                        MyUtils.logWarning("cannot find the selected job");
                    }
                }
            }
            else
            {
                MyUtils.logWarning("there is no text component");
            }
        }
        else
        {
            MyUtils.logWarning("there is no selected game object");
        }
    }

    void confirmedProcess()
    {
        // The acceptance runs 0.1 seconds later, after the confirm dialog has closed. On success
        // the job is removed, the list is rebuilt without stagger and the market's job display is
        // refreshed. Either way selectedJob is cleared once an attempt is made.
        MyUtils.delayProcess(0.1f, () =>
        {
            if ( selectedJob != null )
            {
                // 일감을 가져갔다는 정보를 알려준다.
                bool result = GameData.instance.acceptJob(selectedJob);
                if ( result == true )
                {
                    // 일감들 리스트에서 빼준다.
                    GameData.instance.removeJob(selectedJob);

                    SoundManager.play("okay");

                    // 정상적으로 거래하는 효과가 보여지도록 한다.
                    updateBlocks(false, 0);

                    // 시장에서 일감을 선택한 부분 없앤다.
                    MarketScene.instance.showJobScrolls();
                }
                else
                {
                    SoundManager.play("error");

                    scene.alert("S_ALERT_ACCEPT_JOB_FAILED");
                }

                selectedJob = null;
            }
            else
            {
                MyUtils.logWarning("there is no selected job.");
                SoundManager.play("error");
            }
             
        });


        // This runs right away, before the delayed block above, so selectedBlock is already null
        // when the acceptance happens.
        selectedBlock = null;
    }

    void cancelProcess()
    {
        // Canceling keeps selectedJob, and the next click overwrites it.
        selectedBlock = null;
    }
}
