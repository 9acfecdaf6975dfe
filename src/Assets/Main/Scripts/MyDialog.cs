/*
 * A base dialog that collapses itself on creation and shows or hides by scaling, either at once or
 * with DOTween slide or zoom tweens. On creation it scales itself to the screen height, aligns
 * itself within a padded screen area and adds a shadow. The bAnimating flag is raised when a tween
 * starts and cleared in didShow or didHide, so show and hide refuse to run while a tween is still
 * going. FixedUpdate runs the tutorial, close-delay and auto-hide countdowns and the periodic
 * more-icon check. On Steam the header works as a drag handle, and the dropped position is saved
 * by dialog name and restored in initPosition.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;


public class MyDialog : MonoBehaviour {
  // delclear delegate function
  public delegate void WillShowDelagte (MyDialog dlg);
  public delegate void WillHideDelagte (MyDialog dlg);
  public delegate void DidShowDelagte (MyDialog dlg);
  public delegate void DidHideDelagte (MyDialog dlg);

  /// <summary>
  /// Unknown in hide means reuse the mode of the last show.
  /// </summary>
  public enum AnimationMode {
    Unknown = 0,
    Immediately,
    Slide,
    Zoom,
  };
  /// <summary>
  /// The slide tween scales only Y, while zoom tweens both axes over a shorter time.
  /// </summary>
  public const float ANIM_DURATION_SLIDE = 0.3f;
  public const float ANIM_DURATION_ZOOM = 0.15f;
  /// <summary>
  /// initAlignment keeps this margin from every screen edge, but setPosition only clamps to the
  /// screen itself.
  /// </summary>
  public const float SCREEN_PADDING = 20f;
  private const float TUTORIAL_DEFAULT_REMAIN_TIME = 2f;

  public WillShowDelagte willShowCB;
  public WillHideDelagte willHideCB;
  public DidShowDelagte didShowCB;
  public DidHideDelagte didHideCB;

  public bool bSkipInitScaleY = false;
  public bool bSkipResize = false;
  public bool bDraggable = true;
  public Const.HorizontalAlignment horizonalAlignemnt = Const.HorizontalAlignment.Center;
  public Const.VerticalAlignment verticalAlignment = Const.VerticalAlignment.Middle;
  public Vector2 alignmentOffset = Vector2.zero;
  /// <summary>
  /// A value of -1 turns auto-hide off. show resets it to -1, so set it after calling show.
  /// FixedUpdate counts it down and calls hide once it crosses zero.
  /// </summary>
  [HideInInspector]
  public float autoHideDuration = -1f;

  public MyScene scene;
  public GameObject background;
  public GameObject header;
  public GameObject content; //content area under the top bar
  public GameObject icon;
  public GameObject lblTitle;
  public GameObject btnClose;
  public GameObject iconMore;
  public GameObject displayPanel; //scroll display panel inside content area
  public GameObject templateBlock; //a template for constructing display block
  public GameObject tutorialPanel;
  public GameObject mask; //mask object to hide the displayed blocks inside scroll display panel

  protected Vector2 screenSize = Vector2.zero;
  protected RectTransform rt; //transform component for this dialog
  /// <summary>
  /// A counter that wraps from 21 back to 0, so the more-icon check runs once in every 21
  /// FixedUpdate calls.
  /// </summary>
  protected int updateFrameCount;

  private bool bInitedSize = false;
  private bool bAnimating = false; //there are some animation going
  private bool bDisableGUI = false;
  /// <summary>
  /// Stored by show so that hide(Unknown) can reverse with the same animation.
  /// </summary>
  private AnimationMode animMode = AnimationMode.Immediately;
  private Tweener tween;
  private Tweener tween2;
  private Vector2 orgMoreIconPos = Vector2.zero;
  /// <summary>
  /// The scale used when fully shown, and also the factor getActualBoundarySize applies to raw
  /// sizes. It stays (1,1) unless initSize shrinks it.
  /// </summary>
  public Vector2 targetScale = Vector2.one;
  /// <summary>
  /// Time left before hideTutorialPanel() without force is allowed to hide the panel.
  /// </summary>
  protected float tutorialRemain;
  /// <summary>
  /// While this is above zero, hide returns false. This keeps a fast second click from closing a
  /// dialog that was just opened.
  /// </summary>
  protected float closableRemain;

  //for drag-and-drop
  protected bool isDragging = false;
  /// <summary>
  /// The mouse position minus the dialog pivot position at mouse-down. It keeps the grab point
  /// under the cursor while dragging.
  /// </summary>
  private Vector2 draggingOffset = Vector2.zero;
  /// <summary>
  /// The pivot position recorded at the last drop. isActuallyDragging compares against it.
  /// </summary>
  private Vector2 orgPos = Vector2.zero;


  //------------------ monobehaviour functions ---------------------------
  // this function is called when the object becomes enabled and active
  virtual protected void Awake () {
    // initSize must run before initAlignment, because alignment measures sizes through
    // targetScale.
    screenSize = MyUtils.getScreenSize ();
    rt = GetComponent <RectTransform> ();
    initSize ();
    initAlignment ();
    if (!bSkipInitScaleY) {
      // Collapses Y to zero in one step, so the dialog is invisible until show scales it back up.
      transform.DOScaleY (0, 0f);
    }
    //add shadow
    if (gameObject.GetComponent <Shadow> () == null) {
      Shadow shadow = gameObject.AddComponent <Shadow> ();
      shadow.effectDistance = new Vector2 (10f, -10f);
    }

    //save the more-icon original location
    if (iconMore != null) {
      orgMoreIconPos = iconMore.transform.localPosition;
      iconMore.SetActive (false);
    }

    //tutorial panel
    if (tutorialPanel != null) {
      tutorialPanel.SetActive (false);
    }

    // Removing the header on other platforms also turns off dragging, because OnDrag does nothing
    // without a header.
    if (header != null && ! GameManager.isPlatformSteam ()) {
      Destroy (header);
      header = null;
    }
  } //awake


  // this function is called on the frame when the script gets enabled
  virtual protected void Start () {
    initText ();
    // initPosition runs last, so on Steam a saved drag position replaces the alignment worked out
    // in Awake.
    initByResolution ();
    initPosition ();
  } //start


  // this function is called once per frame
  virtual protected void Update () {
    detectKeyCode ();
    // Mouse-down starts a drag only when the press lands on the header (see OnDrag). Mouse-up
    // saves the position.
    if (GameManager.isPlatformSteam () && bDraggable) {
      if (Input.GetMouseButtonDown (0)) {
        OnDrag ();
      } else if (Input.GetMouseButtonUp (0)) {
        OnDrop ();
      }

      if (isDragging) {
        OnDragging ();
      }
    }
  } //update


  virtual protected void detectKeyCode() {
  }


  // this function is called every fixed framerate frame
  virtual protected void FixedUpdate () {
    // countdown tutorial to allow hide
    float deltaTime = Time.deltaTime;
    if (tutorialRemain > 0f) {
      tutorialRemain -= deltaTime;
    }

    //prevent double clicking
    if (closableRemain > 0f) {
      closableRemain -= deltaTime;
    }

    //hide dialog
    if (autoHideDuration > 0f) {
      autoHideDuration -= deltaTime;
      // Checking below zero, not at or below, means an exact landing on 0 stops the countdown
      // without hiding.
      if (autoHideDuration < 0f) {
        hide ();
      }
    }

    if (this.isActiveAndEnabled) {
      if (updateFrameCount == 0) {
        shouldShowMoreIcon ();
      }
      updateFrameCount++;
      if (updateFrameCount > 20) {
        updateFrameCount = 0;
      }
    }
  } //FixedUpdate
  //-------------------------------------------------







  //------------------- public API -----------------------
  //restore to original size
  private void initSize () {
    // The size is applied once. It stays as set for stretched layouts or when bSkipResize is on.
    if (MyUtils.isStretch (this) || bSkipResize) {
      return;
    }

    if (!bInitedSize) {
      bInitedSize = true;
      Vector2 actualSize = getActualBoundarySize (this);
      // Scales down against a 1136-unit reference height. For example, a screen height of 852
      // gives hScale 0.75 and targetScale (0.75, 0.75). Heights of 1136 or more leave the scale at
      // 1.
      float hScale = screenSize.y/1136f;
      if (hScale > 0f && hScale < 1f) {
        targetScale = new Vector2 (hScale, hScale);
        transform.DOScaleX (targetScale.x, 0f);
        transform.DOScaleY (targetScale.y, 0f);
      }
    }
  } //initSize


  public void log (string str) {
    MyUtils.log (str);
  } //log


  public void logWarning (string str) {
    MyUtils.logWarning (str);
  } //logWarning


  public void logError (string str) {
    MyUtils.logError (str);
  } //logError


  /// <summary>
  /// This and the two dialog helpers below pass straight through to the owning scene.
  /// </summary>
  public MyAlertDialog alert (string key, MyAlertDialog.OnHideDelegate callback = null,
        string buttonText = null, GameObject custPanel = null, 
            bool bPlaySoundEffect = true, float delayLeave = -1f) {
    return scene.alert (key, callback, buttonText, custPanel, bPlaySoundEffect, delayLeave);
  } //alert


  public MyConfirmDialog confirm (string key, MyConfirmDialog.OnOkayDelegate okCB=null, 
        MyConfirmDialog.OnCancelDelegate cancelCB=null,
        string buttonOkayText=null, string buttonCancelText=null, 
        GameObject custPanel=null, bool bPlaySoundEffect=true) { 
    return scene.confirm (key, okCB, cancelCB, buttonOkayText, 
                          buttonCancelText, custPanel, bPlaySoundEffect);
  }


	public MyConfirmDialog confirmCust(string key, MyConfirmDialog.OnOkayDelegate okCB, 
          MyConfirmDialog.OnCancelDelegate cancelCB, Sprite aCustIcon, string aCustText, float custPanelH = 50) {
    return scene.confirmCust (key, okCB, cancelCB, aCustIcon, aCustText, custPanelH);
  }
    

  //get actual boundary size including scale factor
  public Vector2 getActualBoundarySize () {
    return getActualBoundarySize (gameObject);
  }


  //get actual boundary size including scale factor
  public Vector2 getActualBoundarySize (Component comp) {
    return getActualBoundarySize (comp.gameObject);
  }


  //get actual boundary size including scale factor
  public Vector2 getActualBoundarySize (GameObject gobj) {
    // Multiplies the raw boundary size by targetScale, for example 400x300 at 0.75 becomes
    // 300x225. Any zero or negative scale component leaves the size unscaled.
    Vector2 vec = MyUtils.getBoundarySize (gobj);
    Vector2 scale = targetScale;
    if (scale.x > 0f && scale.y > 0f) {
      vec.x *= scale.x;
      vec.y *= scale.y;
    }
    return vec;
  }
    

  public void initAlignment () {
    if (MyUtils.isStretch (this)) {
      return;
    }
    if (horizonalAlignemnt == Const.HorizontalAlignment.None &&
        verticalAlignment == Const.VerticalAlignment.None) {
      return;
    }
    // Example on a 640x1136 screen with a 400x300 dialog at Center/Middle: x = (640-400)/2 = 120
    // and y = (1136-300)/2 = 418. The offset is added next, and the result is then clamped to stay
    // 20 units inside each edge.
    Vector2 vec = getActualBoundarySize (this);
    float x = 0f;
    float y = 0f;
    float padding = SCREEN_PADDING;

    switch (horizonalAlignemnt) {
      case Const.HorizontalAlignment.Left:
        x = padding;
        break;
      case Const.HorizontalAlignment.Center:
        x = (screenSize.x - vec.x)/2f;
        break;
      case Const.HorizontalAlignment.Right:
        x = screenSize.x - padding - vec.x;
        break;
    }

    switch (verticalAlignment) {
      case Const.VerticalAlignment.Bottom:
        y = padding;
        break;
      case Const.VerticalAlignment.Middle:
        y = (screenSize.y - vec.y)/2f;
        break;
      case Const.VerticalAlignment.Top:
        y = screenSize.y - padding - vec.y;
        break;
    }

    x += alignmentOffset.x;
    y += alignmentOffset.y;

    if (x < padding) {
      x = padding;
    } else if (x + vec.x > screenSize.x - padding) {
      x = screenSize.x - padding - vec.x;
    }
    if (y < padding) {
      y = padding;
    } else if (y + vec.y > screenSize.y - padding) {
      y = screenSize.y - padding - vec.y;
    }
    setPosition (x, y);
  } //initAlignment


  //ensure the position is within the boundary of screen
  private Vector2 setPosition (float x, float y) {
    // x and y are the lower-left corner. They are clamped so the whole scaled dialog stays on
    // screen, then turned into a transform position by adding pivot times size. For example,
    // x=120, width 400 and pivot 0.5 give position.x 320. The clamped corner is returned.
    Vector2 vec = getActualBoundarySize (this);
    float width = vec.x;
    float height = vec.y;
    float pivotX = rt.pivot.x;
    float pivotY = rt.pivot.y;

    if (x < 0f) {
      x = 0f;
    } else if (x > screenSize.x - width) {
      x = screenSize.x - width;
    }

    if (y < 0f) {
      y = 0f;
    } else if (y > screenSize.y - height) {
      y = screenSize.y - height;
    }

    transform.position = new Vector2 (x + pivotX * width, y + pivotY * height);
    return new Vector2 (x, y);
  } //setPosition


  private void shouldShowMoreIcon () {
    if (displayPanel != null && iconMore != null) {
      Vector3 scrollViewLocalPos = displayPanel.transform.localPosition;
      float boundaryHeight = getActualBoundarySize (displayPanel).y;
      float contentHeight = getActualBoundarySize (displayPanel.transform.parent).y;
      // The content counts as scrolled to the end when its local y plus the viewport height is
      // within 10 units of the content height. For example, 590 + 400 >= 1000 - 10. Only otherwise
      // is the more icon shown.
      if (scrollViewLocalPos.y + contentHeight >= boundaryHeight - 10f) {
        hideMoreIcon ();
      } else {
        showMoreIcon ();
      }
    }
  } //shouldShowMoreIcon
  //--------------------------------------------

  protected virtual void initText() {
  }


  protected virtual void initByResolution() {
  }


  //default alignment position
  virtual protected void initPosition () {
    // Positions saved by an earlier drop are read by dialog name. Values at or below -9000 mean
    // nothing was saved. The saved x is passed unchanged and the saved y minus the scaled height
    // is passed, both as the lower-left corner that setPosition expects.
    if (GameManager.isPlatformSteam ()) {
      float posX = UserPref.getDialogPosX (name);
      float posY = UserPref.getDialogPosY (name);
      if (posX > -9000f && posY > -9000) {
        Vector2 boundarySize = getActualBoundarySize (this);
        setPosition (posX, posY - boundarySize.y);
      }
    }
  } //initPosition


  public bool isVisible () {
    Vector3 scale = gameObject.transform.localScale;
    // Collapsing to zero scale on hide counts as hidden even while the object is still active.
    return gameObject.activeInHierarchy && scale.x > 0f && scale.y > 0f;
  }


  public void setAnimatingFlag (bool val) {
    bAnimating = val;
  }
  //----------------------------------------------
      
    
  public virtual bool show (AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
    gameObject.SetActive (true);
    // Shows at targetScale, so the full size matches the resolution scaling from initSize.
    return show (targetScale, mode, bPlaySoundEffect);
  } //show


  public virtual bool show (Vector2 fullScale, AnimationMode mode = AnimationMode.Slide, 
                            bool bPlaySoundEffect = true) {
    if (bAnimating) {
      log ("dialog is animating!");
      return false;
    }

    gameObject.SetActive (true);
    animMode = mode;
    // Immediately mode finishes at once through didShow. Slide and zoom clear bAnimating later in
    // their OnComplete callbacks.
    switch (mode) {
      case AnimationMode.Immediately:
        transform.localScale = fullScale;
        didShow ();
        break;
      case AnimationMode.Slide:
        slideDown (fullScale);
        break;
      case AnimationMode.Zoom:
        zoomIn (fullScale);
        break;
    }
    autoHideDuration = -1f;
    if (bPlaySoundEffect) {
      SoundManager.play ("dialog_show");
    }
    // The dialog is registered as visible right away, not when the tween finishes.
    shouldShowMoreIcon ();

    GameManager.addVisibleDialog (this);
    return true;
  } //show
    

  public virtual bool hide (bool bPlaySoundEffect) {
    return hide (AnimationMode.Unknown, bPlaySoundEffect);
  }
    

  public virtual bool hide (AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true) {
    if (bAnimating) {
      log ("dialog is animating!");
      return false;
    }

    if (closableRemain > 0f) {
      log ("not closable yet, remain: " + closableRemain);
      return false;
    }

    if (mode == AnimationMode.Unknown) {
      mode = animMode;
    }

    switch (mode) {
      case AnimationMode.Immediately:
        // Keeps X at full scale and collapses only Y, the same end state a slide-up reaches.
        transform.localScale = new Vector2 (targetScale.x, 0f);
        didHide ();
        break;
      case AnimationMode.Slide:
        slideUp ();
        break;
      case AnimationMode.Zoom:
        zoomOut ();
        break;
    }
    if (bPlaySoundEffect) {
      SoundManager.play ("dialog_hide");
    }
    // The dialog is unregistered as soon as hiding starts, before any tween finishes.
    GameManager.removeVisibleDialog (this);

    return true;
  } //hide


  public virtual void doClose () {
    doClose (AnimationMode.Unknown);
  }
    

  public virtual void doClose (AnimationMode mode) {
    // When the GUI is disabled, the dialog shows a growl and plays the error sound instead of
    // closing.
    if (isAbleToClickButton ()) {
      hide (mode);
    } else {
      scene.growl ("S_GROWL_DISABLE_UI_TEMPORARILY");
      SoundManager.playError ();
    }
  } //doClose 
    

  public virtual void doClickBlock () {
    SoundManager.playClickButton ();
  } //doClickBlock


  protected void disableCloseButton () {
    if (btnClose != null) {
      MyUtils.disableButton (btnClose, false);
      // Passes the slide duration constant (0.3) as the opacity value, so the disabled button is
      // drawn at 30% opacity.
      MyUtils.setOpacity (btnClose, ANIM_DURATION_SLIDE);
    } else {
      MyUtils.logWarning ("cannot find close button game object!");
    }
  } //disableCloseButton


  protected void enableCloseButton () {
    if (btnClose != null) {
      MyUtils.enableButton (btnClose, false);
      MyUtils.setOpacity (btnClose, 1f);
    } else {
      MyUtils.logWarning ("cannot find close button game object!");
    }
  } //enableCloseButton


  //calculate the content area height by resolution and content alignment
  virtual protected void adjustContentHeight () {
  }


  //scale X and Y to full scale
  protected void zoomIn (Vector2 fullScale) {
    // These guards repeat the bAnimating check from show and hide. They stop a tween from starting
    // while another runs, which would otherwise leave two OnComplete callbacks.
    if (!bAnimating) {
      bAnimating = true;
      if (willShowCB != null) {
        willShowCB (this);
      }
      tween = transform.DOScaleX (fullScale.x, ANIM_DURATION_ZOOM);
      // Only the Y tween gets OnComplete. Both tweens share one duration, so didShow fires when
      // the zoom ends.
      tween2 = transform.DOScaleY (fullScale.y, ANIM_DURATION_ZOOM).OnComplete (didShow);
    }
  } //zoomIn


  //scale X and Y to 0
  protected void zoomOut () {
    if (!bAnimating) {
      bAnimating = true;
      if (willHideCB != null) {
        willHideCB (this);
      }
      tween = transform.DOScaleX (0f, ANIM_DURATION_ZOOM);
      tween2 = transform.DOScaleY (0f, ANIM_DURATION_ZOOM).OnComplete (didHide);
    }
  } //zoomOut


  //scale Y to full scale
  protected void slideDown (Vector2 fullScale) {
    if (!bAnimating) {
      bAnimating = true;
      if (willShowCB != null) {
        willShowCB (this);
      }
      tween = transform.DOScaleY (fullScale.y, ANIM_DURATION_SLIDE).OnComplete (didShow);
    }
  } //slideDown


  //scale Y to 0
  protected void slideUp () {
    if (!bAnimating) {
      bAnimating = true;
      if (willHideCB != null) {
        willHideCB (this);
      }
      tween = transform.DOScaleY (0f, ANIM_DURATION_SLIDE).OnComplete (didHide);
    }
  } //slideUp


  /// <summary>
  /// Jumping active tweens to their end also fires their OnComplete, so didShow or didHide still
  /// run and bAnimating is cleared.
  /// </summary>
  public void completeAnimation () {
    if (tween != null && tween.IsActive ()) {
      tween.Complete ();
    }
    if (tween2 != null && tween2.IsActive ()) {
      tween2.Complete ();
    }
  } //completeAnimation


  //notify animation completion
  protected virtual void didShow () {
    bAnimating = false;
    if (didShowCB != null) {
      didShowCB (this);
    }
  } //didShow
    

  //notify animation completion
  protected virtual void didHide () {
    bAnimating = false;
    // Deactivating the object stops Update and FixedUpdate for this dialog until show activates it
    // again.
    gameObject.SetActive (false);
    hideMoreIcon ();
    if (didHideCB != null) {
      didHideCB (this);
    }
  } //didHide


  //show interactable icon to indicate scrollable content
  protected void showMoreIcon () {
    if (iconMore != null) {
      // The position and shake distance are reset only when the icon goes from hidden to shown, so
      // a visible icon keeps its current movement.
      if (!iconMore.activeInHierarchy) {
        iconMore.transform.localPosition = orgMoreIconPos;
        MyShaker shaker = iconMore.GetComponent <MyShaker> ();
        if (shaker != null) {
          shaker.distance = 0.2f;
        }
      }
      iconMore.SetActive (true);
    }
  } //showMoreIcon


  //hide the interactable icon
  protected void hideMoreIcon () {
    if (iconMore != null) {
      iconMore.SetActive (false);
    }
  } //hideMoreIcon
    

  //check if display panel is scrolled to the bottom
  public bool isDisplayPanelScrollToBottom (GameObject displayPanel) { 
    Vector3 scrollViewLocalPos = displayPanel.transform.localPosition;
    float boundaryHeight = getActualBoundarySize (displayPanel).y;
    float contentHeight = getActualBoundarySize (displayPanel.transform.parent).y;    
    log ("display panel local pos: " + scrollViewLocalPos + ", parent height: " + contentHeight);
    // Uses the same 10-unit tolerance as shouldShowMoreIcon. For example, content 1000 high,
    // viewport 400 and local y 590 give 990 >= 990, which counts as the bottom.
    return scrollViewLocalPos.y + contentHeight >= boundaryHeight - 10f;
  } //isDisplayPanelScrollToBottom


  public void updateMoreIcon () {
  } //updateMoreIcon

    
  public void adjustIconSize () {
    Image image = icon.GetComponent <Image> ();
    Sprite sprite = image.sprite;
    float minSize = 50f;
    float width = sprite.rect.width;
    float height = sprite.rect.height;
    // The longer side is set to 50 and the aspect ratio is kept. A 200x100 sprite has ratio 0.5
    // and becomes 50x25. A 100x200 sprite has ratio 2 and becomes 25x50.
    float ratio = height/width;

    if (width > height) {
      width = minSize;
      height = width * ratio;
    } else {
      height = minSize;
      width = height/ratio;
    }

    icon.SetSize (new Vector2 (width, height));
  } //adjustIconSize


  //used as root dialog only
  public virtual bool isAbleToClickButton () {
    return !bDisableGUI;
  }
    

  public void disableGUI() {
    bDisableGUI = true;
  }
    

  public void enableGUI() {
    bDisableGUI = false;
  }


  //show the empty message in center of scrollview/display panel
  public void showEmptyMessage () {
    if (displayPanel != null) {
      if (iconMore != null) {
        iconMore.SetActive (false);
      }
      // Collapses the scroll content to zero height before adding the message. The message is
      // centred by placing it at half the viewport width and minus half its height from the panel
      // origin.
      setContentHeight (0f);
      Vector2 boundarySize = MyUtils.getBoundarySize (displayPanel.transform.parent);
      string message = MyUtils.getString ("S_NO_DATA");
      GameObject gameObject = MyUtils.createTextGameObject (message, MyColor.textColor, 32, TextAnchor.MiddleCenter);
      gameObject.name = "Empty Message";
      Text text = gameObject.GetComponent <Text> ();
      text.raycastTarget = false;
      gameObject.transform.SetParent (displayPanel.transform);
      gameObject.SetSize (new Vector2 (400f, 50f));
      gameObject.transform.localPosition = new Vector2 (boundarySize.x/2f, -boundarySize.y/2f);
      gameObject.transform.localScale = Vector2.one;
    } else {
      logWarning ("display panel is null!");
    }
  } //showEmptyMessage


  //set height of display panel
  public void setContentHeight (float h) {
    if (displayPanel != null) {
      displayPanel.SetHeight (h);
    }
  } //setContentHeight 


  //show tutorial alert panel, only used to teach onetimeonly during game
  public virtual void showTutorialPanel() {
    showTutorialPanel (TUTORIAL_DEFAULT_REMAIN_TIME);
  }


  //show tutorial alert panel, only used to teach onetimeonly during game
  public virtual void showTutorialPanel(float aRemainTime) {
    if (tutorialPanel != null) {
      tutorialRemain = aRemainTime;
      tutorialPanel.SetActive (true);
    }
  } //showTutorialPanel


  //hide tutorial panel
  public virtual void hideTutorialPanel() {
    hideTutorialPanel (false);
  }


  //hide tutorial panel, if force is set to true then use setActive (false) directly
  public virtual void hideTutorialPanel(bool bForce) {
    if (tutorialPanel != null) {
      // Without force, the panel stays up until the countdown from showTutorialPanel has run out.
      if (tutorialRemain <= 0f || bForce) {
        tutorialPanel.SetActive (false);
      }
    }
  } //hideTutorialPanel


  public virtual void setClosableDelay (float val) {
    closableRemain = val;
  } //setClosableDelay


  //-----------------------
  //drag and drop functionality
  private void OnDrag () {
    if (!isDragging && header != null) {
      Vector2 mousePos = Input.mousePosition;
      Rect area = MyUtils.getRectArea (header);
      if (area.Contains (mousePos) && isVisible ()) {
        bool bMove2Top = false;
        //switch to top if clicked on top area and no other dialog is dragging  
        MyDialog currDlg = TempData.instance.currDraggingDlg;
        // Taking over the drag is allowed when no dialog is being dragged, or when this dialog has
        // a higher sibling index than the one being dragged. A higher index means this dialog is
        // drawn later, on top.
        if (currDlg == null || currDlg == this) {
          bMove2Top = true;
        } else if (currDlg != this) { //locate at top level if below other dialogs
          int currDlgIdx = currDlg.transform.GetSiblingIndex ();
          int idx = transform.GetSiblingIndex ();
          if (idx > currDlgIdx) {
            bMove2Top = true;
          }
        }

        if (bMove2Top) {
          if (currDlg != null) {
            // Only one dialog drags at a time. The previous owner's flag is cleared and TempData
            // points to this dialog.
            currDlg.isDragging = false;
          }
          TempData.instance.currDraggingDlg = this;

          Vector2 orgDlgPos = transform.position;
          draggingOffset = mousePos - orgDlgPos;
          isDragging = true;
        }
      }
    }
  } //OnDrag


  //return true if it is actually a drag event but not just a mouse-down/up event
  public bool isActuallyDragging () {
    if (header != null) {
      Vector2 dialogPos = transform.position;
      float dx = Mathf.Abs (dialogPos.x - orgPos.x);
      float dy = Mathf.Abs (dialogPos.y - orgPos.y);
      // Reports movement of more than 1 unit on either axis since the last recorded drop position.
      return dx > 1f || dy > 1f;
    }
    return false;
  } //isActuallyDragging


  private void OnDrop () {
    if (isDragging) {
      isDragging = false;
      // The pivot position is kept as orgPos and also saved per dialog name for initPosition to
      // restore.
      Vector2 pos = orgPos = transform.position;
      UserPref.setDialogPosX (name, pos.x);
      UserPref.setDialogPosY (name, pos.y);
      TempData.instance.currDraggingDlg = null;
    }
  } //OnDrop


  private void OnDragging () {
    if (isDragging) {
      Vector2 boundarySize = getActualBoundarySize (this);
      Vector2 mousePos = Input.mousePosition;
      Vector2 expectedPos = mousePos - draggingOffset;
      float pivotX = rt.pivot.x;
      float pivotY = rt.pivot.y;
      // Turns the wanted pivot position into the lower-left corner that setPosition clamps. For
      // example, mouse x 500, offset 20, pivot 0.5 and width 400 give x = 480 - 200 = 280.
      float x = expectedPos.x - pivotX*boundarySize.x;
      float y = expectedPos.y - pivotY*boundarySize.y;
      setPosition (x, y);
    }
  } //OnDragging


  //to determine if ESC key should close this dialog, override it as neccessary
  public virtual bool isEscapable () {
    return true;
  } //isEscapable


  //special function for forcing ESC key behavior, just like cancel button
  public virtual bool processEscFunc () {
    return false;
  } //processEscFunc
  //--------------------------------------------------------------


  protected bool bShowingHotkey = false;
  protected virtual void showHotKeys () {
    bShowingHotkey = !bShowingHotkey;
  }
}
