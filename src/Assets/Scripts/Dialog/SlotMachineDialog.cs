/*
 * Runs a ring-shaped slot machine: 24 blocks around a square panel, bets on nine item types, and a
 * highlight that steps around the ring and pays out where it stops. Bets come off the local money
 * at once. doStart commits that money to GameData and starts a coroutine that moves the highlight,
 * first speeding up and then slowing down, and finish settles the block it stops on. Winnings
 * build up in win, which is kept in GameData.slotMachineWinMoney, until doTransfer moves them into
 * the player's money. While bRunning is set, the bet, start, rebet, transfer and close handlers
 * return early.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Advertisements;
using DG.Tweening;


public class SlotMachineDialog : MyDialog 
{
	enum BlockType
	{
		Wood1 = 0,
		Ore2,
		Herb3,
		Wood4,
		Ore5,
		Herb6,
		Wood7,
		Ore8,
	}
	
	/* fields */
	const int NUMBER_PER_WAY = 7;
	/// <summary>
	/// Upper limit of the bet on one type; doBet clips any bet that would go past it.
	/// </summary>
	const int MAX_BET = 999;
	/// <summary>
	/// Number of bettable types, keyed 1 to 9 in betDic and lastBetDic; block values above this,
	/// such as 77, are not bets.
	/// </summary>
	const int TOTAL_BLOCK_TYPES = 9;
	/// <summary>
	/// Block value that pays nothing and re-enables Start with the current bets kept, giving an
	/// extra spin.
	/// </summary>
	const int ONE_MORE_TIME_TYPE = 77;

	public GameObject lblWin;
	public GameObject lblMoney;
	public GameObject animationObj;

	public GameObject btnStart;
	public GameObject btnTransfer;
	public GameObject btnRetbet;
	
	public GameObject[] betBlocks;
	public GameObject[] betValueButtons;

	/// <summary>
	/// Payout multiplier per type, indexed by type - 1; a bet of 10 on type 9 adds 10 * 100 = 1000
	/// to win.
	/// </summary>
	int[] ODDS_ARRAY = {2,5,10,15,20,20,30,50,100};
	int[] CHANCE_ARRAY = {100,100,100,66,50,50,50,40,20};	// 情抽到某些特殊BlockType的機率，在1~100之間
	/// <summary>
	/// The ring in placement order, starting at the top-left block; each entry's index is the
	/// block's ring position and its value is the type. The 24 entries fill 7 top, 6 right, 6
	/// bottom and 5 left positions in _createBlock.
	/// </summary>
	int[] BLOCK_ARRAY = {3,5,6,9,2,1,4,6,1,77,2,1,
						 3,5,1,8,2,1,4,7,1,77,2,1};
	UnityEngine.Color NORMAL_BLOCK_COLOR_DARK = new Color32(28, 28, 28, 255);
	UnityEngine.Color NORMAL_BLOCK_COLOR_LIGHT = new Color32(240, 240, 240, 255);
	UnityEngine.Color HIGHLIGHTED_BLOCK_COLOR = new Color32(246, 65, 136, 255);
	UnityEngine.Color HIGHLIGHTED_BET_BLOCK_COLOR = new Color32(255, 255, 50, 255);
	IEnumerator periodCallCoroutine = null;
	int totalBlocks = 0;
	float elapsedTime = 0f;
	List<GameObject> blocks = new List<GameObject>();
	/// <summary>
	/// Current bet per type; lastBetDic holds the previous round's bets for doReBetAll.
	/// </summary>
	Dictionary<int, int> betDic = new Dictionary<int, int>();
	Dictionary<int, int> lastBetDic = new Dictionary<int, int>();
	GameObject lastSelectedBlock;
	GameObject lastSelectedBetValueBtn;
	/// <summary>
	/// True while a spin or a transfer count runs; handlers return early and isEscapable refuses
	/// escape.
	/// </summary>
	bool bRunning = false;
	
	float speed = 0f;		// 轉盤轉動現在速度
	int steps = 0;			// 現在走了幾格
	int totalSteps = 0;		// 預期會走多少格
	/// <summary>
	/// Ring index of the highlighted block; it carries over between spins and across openings
	/// through TempData.slotMachineLastIndex.
	/// </summary>
	int selectedBlockIdx = 0;
	int betValue = 1;
	/// <summary>
	/// Local copy of the player's money; bets subtract from it at once, but it is written to
	/// GameData only when a spin starts or a transfer pays.
	/// </summary>
	int money = 0;
	int win = 0;
	
	const int DEFAULT_TOTAL_STEPS = 70;
	const float ACCELERATION = 0.15f;
	
	/* constructor */
	protected override void Awake()
	{
		base.Awake();
		
		templateBlock.SetActive(false);
		
		// Keys 1..9 are created up front so every later betDic[type] or lastBetDic[type] access
		// for a bettable type finds its entry.
		for (int i = 0; i < TOTAL_BLOCK_TYPES; i++)
		{
			betDic.Add(i + 1, 0);
			lastBetDic.Add(i + 1, 0);
		}
	}

	protected override void Start()
	{
		base.Start ();
		
		// Start stays disabled until doBet places a positive bet.
		disableButton(btnStart);
		updateTransferButton();
		
		createBlocks();

		for (int i = 0; i < betBlocks.Length; i++)
		{
			// Each bet block's custValue is its type, which picks the odds shown on it.
			updateBlockOdds(betBlocks[i]);
		}
	}
	
	void updateTransferButton()
	{
		if (win == 0)
		{
			disableButton(btnTransfer);
		}
		else
		{
			enableButton(btnTransfer);
		}
	}

	protected override void initText()
	{
		base.initText ();

        string title = MyUtils.getString("S_SLOT_MACHINE_DLG_TITLE");
        MyUtils.changeText(lblTitle, title);
	}

	protected override void Update ()
	{
		base.Update ();
		
        // For testing.
        if (Input.GetKeyUp(KeyCode.R))
		{
			// 快速開始（直接押100元）
			testing_quickStart();
		}
	}

	#region UI
	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		bool result = base.show(mode, bPlaySoundEffect);
		
		if(result)
		{
      		// Reload state that may have changed while the dialog was closed; betValue comes from
      		// TempData so the chosen bet size survives reopening.
      		money = GameData.instance.playerData.money;
			win = GameData.instance.slotMachineWinMoney;
			betValue = TempData.instance.slotMachineSelectedBetValue;
			
			updateHighlightedBetValueButton();
			disableButton(btnRetbet);
			
			// clearBet also copies the current bets into lastBetDic before zeroing them.
			clearBet();
			updateWin();
			updateMoney();
		}

		return result;
	}
	#endregion
	
	public void createBlocks()
	{
		totalBlocks = BLOCK_ARRAY.Length;
		int createIndex = 0;
		foreach(int type in BLOCK_ARRAY)
		{
			// Each block is built in its own coroutine, so blocks fills later and setup that needs
			// the ring waits for didFinishUpdateBlocks.
			createBlock(type, createIndex);
			createIndex++;
		}
	}

	private void didFinishUpdateBlocks()
	{
		// Restore the previous stopping point, so each spin continues from where the last one
		// ended.
		selectedBlockIdx = TempData.instance.slotMachineLastIndex;
		updateHighlightedBlock(selectedBlockIdx);
		
		attemptShowTutorialPanel();
	}
	
	private void attemptShowTutorialPanel()
	{
		if (tutorialPanel != null)
		{
			if (tutorialPanel.activeInHierarchy == false)
			{
				string tipKey = "SlotMachineDialog_Tutorial";
				int tipCount = GameData.instance.getTipCount(tipKey);
				// The tutorial shows only while the tip count is below 1; raising it stops it from
				// showing again.
				if(tipCount < 1)
				{
					GameData.instance.increaseTipCount(tipKey, 99);
					showTutorialPanel();
				}
			}
		}
	}
	
	private void updateWin()
	{
		MyUtils.changeText(lblWin, win.ToString());
	}
	
	private void updateMoney()
	{
		MyUtils.changeText(lblMoney, money.ToString());
	}

	#region block methods
	private void createBlock (int type, int index)
	{
		StartCoroutine(this._createBlock(type, index));
	}

	private IEnumerator _createBlock(int type, int index)
	{
		// Wait for the next frame before measuring the panel and template sizes.
		yield return new WaitForSeconds(0f);

		float panelSize = MyUtils.getBoundarySize(displayPanel).x;
		float blockSize = MyUtils.getBoundarySize(templateBlock).x;
		float padding = 0f;
		Vector2 pos = Vector2.zero;

		// corner indices 7, 13, 19
		int checkNum1 = NUMBER_PER_WAY;
		// With NUMBER_PER_WAY 7 these are 7, 13 and 19: top holds 0..6, right 7..12, bottom 13..18
		// and left 19 onward.
		int checkNum2 = checkNum1 + NUMBER_PER_WAY - 1;
		int checkNum3 = checkNum2 + NUMBER_PER_WAY - 1;

		GameObject block = Instantiate (templateBlock);
		block.name = "Block - " + index;
		block.transform.SetParent(displayPanel.transform);
		
		// Top row default: index 3 sits at x = 3 * blockSize, y = 0.
		float x = (index) * blockSize;
		float y = 0f;
		
		if(index >= checkNum1 && index < checkNum2)
		{ // Right
			x = panelSize - blockSize;
			// Index 7 sits one block below the top at y = -blockSize, down to index 12 at y = -6 *
			// blockSize.
			y = -((index - checkNum1+1) * blockSize);
		}
		else if(index >= checkNum2 && index < checkNum3)
		{ // Bottom
			// Goes right to left: index 13 sits at x = panelSize - 2 * blockSize, and each later
			// index one block further left.
			x = panelSize - ((index - checkNum2 + 1) * blockSize) - blockSize;
			y = -(panelSize - blockSize);
		}
		else if(index >= checkNum3)
		{ // Left
			x = 0f;
			// Goes bottom to top: index 19 sits at y = -panelSize + 2 * blockSize, and each later
			// index one block higher.
			y = -panelSize + ((index - checkNum3 + 1) * blockSize) + blockSize;
		}
		
		// resize and reposition the block.
		float scale = 1.0f;
		block.transform.SetParent(displayPanel.transform);
		block.transform.localScale = new Vector2(scale, scale);
		block.transform.localPosition = new Vector2(x, y);

		block.SetActive (true);
		blocks.Add (block);
	
		// set obj type
		MyObject myobj = block.GetComponent<MyObject>();
		// custValue carries the block's type, which finish reads to settle the spin.
		myobj.custValue = type;
        Transform picobj = block.transform.Find("Picture");
        Sprite sprite = getSpriteByType(type);
        if (sprite != null)
        {
            MyUtils.changeSprite(picobj, sprite);
        }
		
		// Once the last-indexed block exists, the highlight and tutorial are set up.
		if (index == totalBlocks-1)
		{
			didFinishUpdateBlocks();
		}
	}

	/// <summary>
	/// Maps a type to its sprite name; other values return null and the block keeps the template
	/// picture.
	/// </summary>
	private Sprite getSpriteByType(int type)
	{
		string name = null;
        switch (type)
        {
            case 1: name = "material_wood_1"; break;
            case 2: name = "material_ore_1"; break;
            case 3: name = "material_herb_1"; break;
            case 4: name = "material_wood_4"; break;
            case 5: name = "material_ore_5"; break;
            case 6: name = "material_herb_6"; break;
            case 7: name = "material_runestone_jera"; break;
            case 8: name = "material_magical_dust_red"; break;
            case 9: name = "material_crystal_blue"; break;
			case 77: name = "misc_one_more"; break;
		}
		if(name != null)
		{
            return MyUtils.getSpriteFromSheet(name);
		}
		return null;
	}
	#endregion

	#region method
	public override void doClose(AnimationMode mode = AnimationMode.Unknown)
	{
		if (bRunning)
		{
			return;
		}
		
		// When idle this only clears a leftover coroutine; finish runs only while bRunning is set.
		stopPeriodCall();
		bRunning = false;
		
		base.doClose(mode);
	}
	
	public void doTransfer()
	{
		if (bRunning)
		{
			return;
		}
		
		bRunning = true;
		
		disableButton(btnRetbet);
		disableButton(btnTransfer);
		btnClose.SetActive(false);
		
		// Money is raised by win before win is zeroed below, so the two calls must stay in this
		// order. The callback re-enables rebet and close after the count animation; transfer stays
		// disabled because win is then 0.
		increasePlayerMoney(win, delegate ()
		{
			bRunning = false;
			
			// enable buttons which be disabled beforehand
			enableButton(btnRetbet);
			btnClose.SetActive(true);
		});
		
		increaseWinMoney(-win, null, false);
		GameData.instance.slotMachineWinMoney = 0;
	}
	
	/// <summary>
	/// Places last round's bets again, or assignedBet on each type when it is positive, then spins.
	/// Types go 1 to 9 and the loop stops at the first type the money cannot cover, leaving later
	/// types unbet. Each value replaces the type's current bet instead of adding to it. E.g. money
	/// 250 with assignedBet 100 bets types 1 and 2 only.
	/// </summary>
	public void doReBetAll(int assignedBet = -1)
	{
		if (bRunning)
		{
			return;
		}

		for (int i = 0; i < TOTAL_BLOCK_TYPES; i++)
		{
			int type = i + 1;
			int val = (assignedBet > 0 ? assignedBet : lastBetDic[type]);
			
			if (money >= val)
			{
				money -= val;
				betDic[type] = val;
				
				GameObject block = getBetBlockByType(type);
				updateBlockBet(block, val);
				
				continue;
			}
			
			// money not enough
			break;
		}
		
		updateMoney();
		SoundManager.play("beep3");
		// doStart plays an error instead of spinning when no type ended up with a bet.
		doStart();
	}
	
	private GameObject getBetBlockByType(int type)
	{
		int idx = 0;

		//All
		int[] INDEX_ARRAY = {8,0,7,6,5,1,2,3,4};
        // Type to bet block position: type 1 is betBlocks[8], type 2 is betBlocks[0], type 9 is
        // betBlocks[4].
        idx = INDEX_ARRAY[type - 1];

        return betBlocks[idx];
	}

	public void doBet()
	{
		if (bRunning)
		{
			return;
		}

		GameObject block = MyUtils.getSelectedGUI();
		
		// Money must cover the full betValue even when the cap lowers the amount actually taken.
		if (block != null && money >= betValue)
		{
			MyObject myobj = block.GetComponent<MyObject> ();
			int type = myobj.custValue;

			int bet = betValue;
			
			// Clip at MAX_BET: with 995 already bet and betValue 10, exceed is 6, so only 4 is
			// taken and the bet becomes 999; at 999 already, bet is 0 and the error sound plays.
			if (betDic[type] + betValue > MAX_BET)
			{
				int exceed = betDic[type] + betValue - MAX_BET;
				
				bet = betValue - exceed;
				betDic[type] = MAX_BET;
			}
			else
			{
				betDic[type] += betValue;
			}

			if (bet > 0)
			{
				money -= bet;
				
				int val = betDic[type];
				updateBlockBet(block, val);
				updateMoney();
				
				SoundManager.play("beep3");
				// After a bet, Start is usable while rebet, transfer and close stay locked until
				// the round is settled.
				enableButton(btnStart);
				disableButton(btnRetbet);
				disableButton(btnTransfer);
				btnClose.SetActive(false);
			}
			else
			{
				SoundManager.playError();
			}
		}
		else
		{
			SoundManager.playError();
		}
	}
	
	public void doChangeBetValue()
	{
		if (bRunning)
		{
			return;
		}
		
		GameObject block = MyUtils.getSelectedGUI();
		
		if (block != null)
		{
			MyObject myobj = block.GetComponent<MyObject> ();
			
			// store in TempData
			TempData.instance.slotMachineSelectedBetValue = betValue = myobj.custValue;

			updateHighlightedBetValueButton();
			
			SoundManager.play("beep2");
		}
	}

	public void doStart()
	{
		if (bRunning)
		{
			return;
		}

		if (isBetted())
		{
			speed = 0f;

			// Commit the money left after betting; until now the deductions existed only in the
			// local copy.
			GameData.instance.playerData.money = money;
			
			startPeriodCall();
			
			btnClose.SetActive(false);
			disableButton(btnStart);
			disableButton(btnTransfer);
			disableButton(btnRetbet);
			
			SoundManager.play("beep");
		}
		else
		{
			SoundManager.playError();
		}
	}
	#endregion
	
	// disable/enable buttons
	private void disableButton(GameObject btn)
	{
		// Dims the BG, Image and Text children to half opacity where they exist.
		float val = 0.5f;
		MyUtils.disableButton(btn);
		
		Transform t = btn.transform.Find("BG");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}
		
		t = btn.transform.Find("Image");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}

		t = btn.transform.Find("Text");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}
	}
	
	private void enableButton(GameObject btn)
	{
		float val = 1f;
		MyUtils.enableButton(btn);
		
		Transform t = btn.transform.Find("BG");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}
		
		t = btn.transform.Find("Image");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}

		t = btn.transform.Find("Text");
		if (t != null)
		{
			MyUtils.setOpacity(t.gameObject, val);
		}
	}

	#region period call
	public void startPeriodCall()
	{
		if (!bRunning)
		{
			stopPeriodCall();
			
			steps = 0;
			totalSteps = 0;
			
			int count = 0;
			// Choose a spin length of 70 plus randomIntWithin(1, 10) steps and test the type it
			// would land on against CHANCE_ARRAY, rolling again on failure. From index 0, 75 steps
			// lands on 75 % 24 = 3, type 9, which is kept only at chance 20. Landings on 77 skip
			// the test. The loop stops after 31 rolls.
			while (totalSteps == 0)
			{
				totalSteps = DEFAULT_TOTAL_STEPS + MyUtils.randomIntWithin(1, 10);
				
				// The coroutine moves exactly one block per step with wraparound, so this is where
				// the spin will stop.
				int idx = (selectedBlockIdx + totalSteps) % totalBlocks;
				int type = BLOCK_ARRAY[idx];
				
				int chance = 100;
				if (type != ONE_MORE_TIME_TYPE)
				{
					chance = CHANCE_ARRAY[type - 1];
					
					if (!MyUtils.chance(chance))
					{
						totalSteps = 0;
					}
				}
				
				count++;
				if (count > 30)
				{
					break;
				}
			}
			
			periodCallCoroutine = processPeriodCall();
			StartCoroutine(periodCallCoroutine);
			bRunning = true;
		}
	}
	
	public void stopPeriodCall()
	{
		if (periodCallCoroutine != null)
		{
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}
		
		// Only a running spin is settled, so stopping an idle dialog changes no money.
		if (bRunning)
		{
			finish();
			bRunning = false;
		}
	}
	
	public IEnumerator processPeriodCall()
	{
		// Each step waits, adjusts speed, then moves the highlight one block.
		while (steps < totalSteps)
		{
			float interval = 1f - speed; // 第一次默認值設為1
			
			// After ten accelerations speed is 1.5, so the middle of the spin runs at this 0.03 s
			// floor.
			if (interval < 0.03f)
			{
				interval = 0.03f;
			}
			
			yield return new WaitForSeconds(interval);
			
			if (steps < 10)
			{
				// 起始，增加速度
				speed += ACCELERATION;
			}
			else if (steps - totalSteps > -10)
			{
				// 減速
				speed -= ACCELERATION;
			}
			
			// update block index ++
			selectedBlockIdx++;
			if (selectedBlockIdx >= totalBlocks)
			{
				selectedBlockIdx = 0;
			}
			
			updateHighlightedBlock(selectedBlockIdx);
			
			// 每次停下來都會發出beep一聲
			SoundManager.play("beep");
			
			updateAnimationObject(steps, false);
			
			steps++;
		}

		// Saved before stopping so the next spin starts from the block where this one stopped.
		TempData.instance.slotMachineLastIndex = selectedBlockIdx;
		
		// 結束
		stopPeriodCall();
	}

	private void updateAnimationObject(int index, bool bFinal = false)
	{
		// note, here we do NOT add new awake. we simply switching between 2 animations.
		string name = (index % 2 == 1 ? "goblin" : "goblin_walk");
		
		// Even and odd steps alternate two sprites; the final frame is used only for a win.
		if (bFinal)
		{
			name = "goblin_take";
		}
		
		Sprite sprite = MyUtils.getSpriteFromSheet(name);
		MyUtils.changeSprite(animationObj, sprite);
	}
	#endregion

	public void updateBlockBet(GameObject block, int bet)
	{
		Transform numberBlock = block.transform.Find("Number Block");
		Transform text = numberBlock.transform.Find("Text");
		MyUtils.changeText(text, bet.ToString());
	}
	
	public void updateBlockOdds(GameObject block)
	{
		int type = block.GetComponent<MyObject>().custValue;
		int odds = ODDS_ARRAY[type-1];
		
		Transform oddsBlock = block.transform.Find("Odds Block");
		Transform text = oddsBlock.transform.Find("Text");
		MyUtils.changeText(text, odds.ToString());
	}

	public void updateHighlightedBlock(int index)
	{
		// Out-of-range indices are ignored; the previous block is reset to the light color before
		// the new one is marked.
		if (index < totalBlocks)
		{
			GameObject newBlock = blocks[index]; // selected new block
			
			if (lastSelectedBlock != null)
			{
				GameObject lastBG = lastSelectedBlock.transform.Find("BG").gameObject;
				MyUtils.setColor(lastBG, NORMAL_BLOCK_COLOR_LIGHT); // set last one back to default state.
			}
			
			GameObject currBG = newBlock.transform.Find("BG").gameObject;
			MyUtils.setColor(currBG, HIGHLIGHTED_BLOCK_COLOR);
			
			lastSelectedBlock = newBlock;
		}
	}
	
	public void updateHighlightedBetValueButton()
	{
		for (int i = 0; i < betValueButtons.Length; i++)
		{
			GameObject btn = betValueButtons[i];
			MyObject myobj = btn.GetComponent<MyObject>();
			// Only the first button whose custValue equals betValue is highlighted; if none
			// matches, the old highlight stays.
			if (betValue == myobj.custValue)
			{
				if (lastSelectedBetValueBtn != null)
				{
					GameObject lastBG = lastSelectedBetValueBtn.transform.Find("BG").gameObject;
					MyUtils.setColor(lastBG, NORMAL_BLOCK_COLOR_DARK); // set last one back to default state.
				}
				
				GameObject currBG = btn.transform.Find("BG").gameObject;
				MyUtils.setColor(currBG, HIGHLIGHTED_BET_BLOCK_COLOR);
				
				lastSelectedBetValueBtn = btn;
				
				break;
			}
		}
	}
	
	#region private methods
	private bool isBetted()
	{
		foreach (int val in betDic.Values)
		{
			if (val > 0)
			{
				return true;
			}
		}
		
		return false;
	}

	// 處理最終結束的贏面
	private void finish()
	{
		// Settles the stopping block: a type with a bet pays bet * odds into win, a type without
		// one pays nothing, and either way all bets move into lastBetDic. Money bet on the other
		// types is not returned.
		if (selectedBlockIdx < totalBlocks)
		{
			GameObject block = blocks[selectedBlockIdx];
			int type = block.GetComponent<MyObject>().custValue;

			if (type <= TOTAL_BLOCK_TYPES)
			{
				int bet = betDic[type];
			
				if (bet > 0)
				{
					// you are fit!
					int odds = ODDS_ARRAY[type - 1];
					int bonusMoney = (bet * odds);
					
					// Transfer, rebet and close come back only after the win count animation ends.
					increaseWinMoney(bonusMoney, delegate () {
													updateTransferButton();
													enableButton(btnRetbet);
													btnClose.SetActive(true);
												});
					GameData.instance.increaseTotalSlotMachineWinMoney(bonusMoney);
					SoundManager.play("gain_epic_item");

					updateAnimationObject(steps, true);
				}
				else
				{
					SoundManager.play("say_no");
					updateTransferButton();
					enableButton(btnRetbet);
					btnClose.SetActive(true);
				}
				
				clearBet();
			}
			else if (type == ONE_MORE_TIME_TYPE)
			{
                enableButton(btnStart);
				SoundManager.play("say_yes");
			}
		}
		
		// Store win after each settlement so it survives closing the dialog.
		GameData.instance.slotMachineWinMoney = win;
	}
	
	private void clearBet()
	{
		for (int i = 0; i < TOTAL_BLOCK_TYPES; i++)
		{
			int type = i + 1;
			
			// Saving before zeroing is what lets doReBetAll repeat the round.
			lastBetDic[type] = betDic[type];
			
			betDic[type] = 0;
			
			updateBlockBet(betBlocks[i], 0);
		}
	}
	
	/* money related */
	private void increaseWinMoney(int val, MyCountingText.OnFinishDelegate callback = null, bool bPlaySoundEffect = true)
	{
		int from = win;
		
		// Clamped to 0..99999999; the label counts from the old to the new value over one second,
		// then runs the callback.
		win += val;
		
		if (win < 0)
		{
			win = 0;
		}
		else if (win > 99999999)
		{
			win = 99999999;
		}
		
		MyCountingText countingText = lblWin.GetComponent<MyCountingText>();
		countingText.startCounting(from, win, 1f, callback, bPlaySoundEffect);
	}
	
	private void increasePlayerMoney(int val, MyCountingText.OnFinishDelegate callback = null)
	{
		int from = money;
		
		money += val;
		
		GameData.instance.playerData.money = money;
		
		MyCountingText countingText = lblMoney.GetComponent<MyCountingText>();
		countingText.startCounting(from, money, 1f, callback, true);
	}
	#endregion

	public override bool isEscapable ()
	{
		return !bRunning;
	}
	
	private void testing_quickStart()
	{
		doReBetAll(100);
	}
}
