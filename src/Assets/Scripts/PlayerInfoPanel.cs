/*
 * Builds and runs the top toolbar that shows player level, money and gems. Start measures the
 * screen, sizes and lays out the three child panels for the current resolution, restores a saved
 * vertical offset on mobile layouts, then fills the labels without animation. The show methods
 * keep the last displayed values and rewrite a label only when its value changes. Taps open an
 * experience dialog or route to the market, and they are ignored while the panel is being dragged.
 * The drag callbacks switch that state and save the panel's offset from the screen top.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayerInfoPanel : MonoBehaviour
{
	/// <summary>
	/// Horizontal room kept for each child panel's icon; it is added between panels and to each
	/// panel's x position.
	/// </summary>
	private const float ICON_OFFSET_X = 52;

	private Vector2 screenSize = Vector2.zero;
	/// <summary>
	/// Layout scale factors: initByResolution sets scaleX to the bar width over 640, and sets
	/// scaleY to the toolbar height over 80 only on PC resolutions; otherwise scaleY stays 1.
	/// </summary>
	private float scaleX = 1;
	private float scaleY = 1;

	public delegate void OnAdjustPositionDelegate(float offsetY);
	/// <summary>
	/// Called while dragging with the current offset from the screen top; null means no listener.
	/// </summary>
	public OnAdjustPositionDelegate onAdjustUIPosCB = null;

	public GameObject panelLv;
	public GameObject panelMoney;
	public GameObject panelGem;
	public GameObject lblLevel;
	public GameObject lblMoney;
	public GameObject lblGem;
	public MyDialog expDialog;
	public Button btnFinishAdjust;
	/// <summary>
	/// Pending auto-hide of the exp dialog, kept so that a manual close can stop it.
	/// </summary>
	private IEnumerator autoHideDlgCoroutine = null;
	/// <summary>
	/// True between onBeginAdjustPos and onEndAdjustPos; the tap handlers return early while it is
	/// set.
	/// </summary>
	private bool bAdjustingPos = false;

	public void log(string str)
	{
		MyUtils.log(str);
	}
	
	public void logWarning(string str)
	{
		MyUtils.logWarning(str);
	}
	
	public void logError(string str)
	{
		MyUtils.logError(str);
	}
	
	void Start()
	{
		screenSize = MyUtils.getScreenSize();
		
		btnFinishAdjust.gameObject.SetActive(false);
		
		// initByResolution sets a default position first, and initPosition then overrides it on
		// mobile layouts with the saved offset, so this order matters.
		initByResolution();
		initPosition();
		show(false);
		
		// Outside mobile layouts the panel must not be dragged, so its DraggableGUI component, if
		// there is one, is removed.
		if(!isAddjustable())
		{
			DraggableGUI dg = GetComponent<DraggableGUI>();
			if(dg != null)
			{
				Destroy(dg);
			}
		}
	}

	public bool isAddjustable()
	{
		return GameManager.isResolutionForMobile() || GameManager.isResolutionForMobileX();
	}
	
	void initPosition()
	{
		if(isAddjustable())
		{
			float offsetY = UserPref.getUIOffsetY();
			// The saved offset is relative to the screen top, matching what onEndAdjustPos stores;
			// for example, -40 places the panel 40 units below the top.
			transform.position = new Vector2(0, screenSize.y + offsetY);
		}
	}
	
	void initByResolution()
	{
		// Adjust Panel of Player Info
		float scrW = screenSize.x;
		if(GameManager.isResolutionForPC())
		{
			scrW = screenSize.x / 2;
		}
		float tbh = GameManager.getGeneralToolbarHeight();
		Vector2 panelSize = new Vector2(scrW, tbh);
		this.SetSize (panelSize);
		
		if(GameManager.isResolutionForPC())
		{
			// For example, a toolbar height of 120 gives a scaleY of 1.5.
			scaleY = tbh / 80;
		}
		
		float offsetY = screenSize.y;
		if(GameManager.isResolutionForMobileX())
		{
			offsetY -= 88;
		}
		
		transform.position = new Vector2(0, offsetY);

		// Adjust Children Panels
		scaleX = scrW / 640;
		Vector2 size1 = adjustChildPanelSize(panelLv);
		Vector2 size2 = adjustChildPanelSize(panelMoney);
		Vector2 size3 = adjustChildPanelSize(panelGem);
		// Three icon slots of 52 are added to the scaled panel widths, and the leftover width is
		// split into four equal gaps. With a 640 bar and widths of 100, 120 and 80, childrenW is
		// 456 and each gap is 46, so the panels get offsets 46, 244 and 462.
		float childrenW = size1.x + size2.x + size3.x + 52 * 3;
		
		float offsetX = (panelSize.x - childrenW) / 4;
		float offsetNext = offsetX;
		adjustChildPanel(panelLv, offsetNext);
		
		offsetNext += size1.x + offsetX + ICON_OFFSET_X;
		adjustChildPanel(panelMoney, offsetNext);
		
		offsetNext += size2.x + offsetX + ICON_OFFSET_X;
		adjustChildPanel(panelGem, offsetNext);
	}
	
	Vector2 adjustChildPanelSize(GameObject panel)
	{
		// Scales the measured boundary by scaleX and scaleY and returns the new size for the
		// spacing calculation.
		Vector2 bSize = MyUtils.getBoundarySize(panel);
		float sizeX = bSize.x * scaleX;
		float sizeY = bSize.y * scaleY;
		
		Vector2 panelSize = new Vector2(sizeX, sizeY);
		panel.SetSize(panelSize);
		
		return panelSize;
	}
	
	void adjustChildPanel(GameObject panel, float offsetX)
	{
		float yAdj = -3;
		
		Vector2 thisBSize = MyUtils.getBoundarySize(this);
		Vector2 panelBSize = MyUtils.getBoundarySize(panel);
		
		Vector3 pos = panel.transform.localPosition;
		// x is the slot offset plus the icon room scaled by scaleY; y is half the height
		// difference between the child and this panel, plus yAdj.
		pos.x = offsetX + ICON_OFFSET_X*scaleY;
		pos.y = (panelBSize.y - thisBSize.y) / 2 + yAdj;
		
		panel.transform.localPosition = pos;
		
		// adjust icon
		Transform iconTrans = panel.transform.Find("Icon");
		Vector2 iconSize = MyUtils.getBoundarySize(iconTrans);
		Vector2 scaledIconSize = iconSize * scaleY;
		iconTrans.SetSize(scaledIconSize);
		// iconSize is measured before resizing, so the icon moves left by its growth in width; for
		// example, a 40-wide icon at a scaleY of 1.5 grows to 60 and shifts 20 left.
		float offsetDx = scaledIconSize.x - iconSize.x;
		
		pos = iconTrans.transform.localPosition;
		pos.x -= offsetDx;
		
		iconTrans.transform.localPosition = pos;
		
		// adjust text size
		Transform valTrans = panel.transform.Find("Value");
		Text lbl = valTrans.GetComponent<Text>();
		// panelBSize is the already scaled size, so the best-fit text cap is three quarters of it;
		// for example, a height of 40 gives 30.
		int labelSize = Mathf.RoundToInt(panelBSize.y * 0.75f);
		lbl.resizeTextMaxSize = labelSize;
	}
	
	public void show(bool bAnimate = true)
	{
		showPlayerLevel(bAnimate);
		showPlayerMoney(bAnimate);
		showPlayerGem(bAnimate);
		gameObject.SetActive(true);
	}
	
	public void hide()
	{
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Last shown values; -7777 makes the first show call write each label unless the real value
	/// equals it.
	/// </summary>
	int level = -7777;
	int money = -7777;
	int gem = -7777;
	public void showPlayerLevel(bool bAnimate = true)
	{
		if(GameData.instance == null)
		{
			MyUtils.logWarning("game data is null!");
			return;
		}
		
		int level = GameData.instance.playerData.level;
		if(level != this.level)
		{
			this.level = level;
			MyUtils.changeText(lblLevel, level.ToString());
			
			if(bAnimate)
			{
				MyUtils.animateText(lblLevel);
			}
		}
	}
	
	public void showPlayerMoney(bool bAnimate = true)
	{
		if(GameData.instance == null)
		{
			MyUtils.logWarning("game data is null!");
			return;
		}

		// The displayed money adds GameData's picked money to the stored amount.
		int money = GameData.instance.playerData.money
			+ GameData.instance.getPickedMoney();
		if(money != this.money)
		{
			this.money = money;
			MyUtils.changeText(lblMoney, money.ToString());
			
			if(bAnimate)
			{
				MyUtils.animateText(lblMoney);
			}
		}
	}
	
	public void showPlayerGem(bool bAnimate = true)
	{
		if(GameData.instance == null)
		{
			MyUtils.logWarning("game data is null!");
			return;
		}
		int gem = GameData.instance.getGem()
				+ GameData.instance.getPickedGems();
		if(gem != this.gem)
		{
			this.gem = gem;
			MyUtils.changeText(lblGem, gem.ToString());
			
			if(bAnimate)
			{
				MyUtils.animateText(lblGem);
			}
		}
	}
	
	public void doShowExp()
	{
		if(bAdjustingPos)
		{
			return;
		}
		
		// Toggles the dialog: it opens if hidden; otherwise the pending auto-hide is stopped so it
		// cannot fire later, and the dialog hides almost at once.
		if(!expDialog.isVisible())
		{
			StartCoroutine(showExpDialog());
		}
		else
		{
			if(autoHideDlgCoroutine != null)
			{
				StopCoroutine(autoHideDlgCoroutine);
			}
			StartCoroutine(hideExpDialog(0.02f));
		}
	}
	
	public IEnumerator showExpDialog()
	{
		GameObject expVal = expDialog.transform.Find("EXP Value").gameObject;
		GameObject expBar = expDialog.transform.Find("EXP Bar").gameObject;
		GameObject valBar = expBar.transform.Find("Value Bar").gameObject;
		
		int exp = GameData.instance.playerData.exp;
		MyUtils.changeText(expVal, exp.ToString());

		// Exp Bar
		int currLvExp = Monster.calculateReqExp(GameData.instance.playerData.level);
		int nextLvExp = Monster.calculateReqExp(GameData.instance.playerData.level+1);
		
		// Fraction of the way from this level's required exp to the next level's; for example, 100
		// and 200 with 150 exp gives 0.5, which halves the bar width. Values above 1 are clamped.
		float percent = (float)(exp - currLvExp) / (float)(nextLvExp - currLvExp);
		if(percent > 1)
		{
			percent = 1;
		}
		
		Vector2 barSize = expBar.GetSize();
		barSize.x *= percent;

		valBar.SetSize(barSize);
		
		expDialog.show(MyDialog.AnimationMode.Slide, true);
		
		yield return new WaitForSeconds(0.03f);
		
		// The enumerator is kept so that doShowExp can stop this 3-second auto-hide.
		autoHideDlgCoroutine = hideExpDialog(3f);
		
		StartCoroutine(autoHideDlgCoroutine);
	}
	
	public IEnumerator hideExpDialog(float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		expDialog.hide(MyDialog.AnimationMode.Unknown, true);
	}
	
	MyScene getTargetScene()
	{
		// Returns the first non-null of GameScene, MapScene and ChallengeScene, in that order, or
		// null if none exists.
		MyScene ms = null;
		if(GameScene.instance != null)
		{
			ms = GameScene.instance;
		}
		else if(MapScene.instance != null)
		{
			ms = MapScene.instance;
		}
		else if(ChallengeScene.instance != null)
		{
			ms = ChallengeScene.instance;
		}
		return ms;
	}

	public void doExchangeGold()
	{
		// Does nothing on Steam or while dragging. Inside the market the dialog opens directly;
		// elsewhere, once the basic tutorial is finished, a confirmation sets a TempData flag and
		// switches to MarketScene.
		if(GameManager.isPlatformSteam())
		{
			return;
		}

		if(bAdjustingPos)
		{
			return;
		}

		MyScene ms = getTargetScene();

		if(MarketScene.instance != null)
		{
			MarketScene.instance.showExGoldDialog();
		}
		else if(ms != null && Tutorial.isFinishedBasic())
		{
			ms.confirm("S_CONFIRM_EXCHANGE_GOLD_COINS", delegate {
				
				TempData.instance.bShowExchangeGoldDialog = true;
				Singleton<GameManager>.Instance.changeScene("MarketScene", false);
			});
		}
	}
	
	/// <summary>
	/// Same routing as doExchangeGold, but for the gem purchase dialog and its TempData flag.
	/// </summary>
	public void doPurchaseGem()
	{
		if(GameManager.isPlatformSteam())
		{
			return;
		}

		if(bAdjustingPos)
		{
			return;
		}

		MyScene ms = getTargetScene();

		if(MarketScene.instance != null)
		{
			MarketScene.instance.showIAPDialog();
		}
		else if(ms != null && Tutorial.isFinishedBasic())
		{
			ms.confirm("S_CONFIRM_PURCHASE_GEMS", delegate {

				TempData.instance.bShowIAPDialog = true;
				Singleton<GameManager>.Instance.changeScene("MarketScene", false);
			});
		}
	}
	
	public void doFinishAdjustPos()
	{
		DraggableGUI dg = GetComponent<DraggableGUI>();
		dg.finish();
	}
	
	public void onBeginAdjustPos()
	{
		btnFinishAdjust.gameObject.SetActive(true);
		bAdjustingPos = true;
		SoundManager.play("beep2");
	}
	
	public void onEndAdjustPos()
	{
		btnFinishAdjust.gameObject.SetActive(false);
		bAdjustingPos = false;
		
		float posY = transform.position.y;
		// Stores the final y as an offset from the screen top so initPosition can restore it; for
		// example, y at screen height minus 40 stores -40.
		float offsetY = posY - screenSize.y;		

		UserPref.setUIOffsetY(offsetY);
		SoundManager.play("beep2");
	}
	
	public void onAdjustingPos()
	{
		if(onAdjustUIPosCB != null)
		{
			float posY = transform.position.y;
			// Reports the same offset live while dragging.
			float offsetY = posY - screenSize.y;
			
			onAdjustUIPosCB(offsetY);
		}
	}
}
