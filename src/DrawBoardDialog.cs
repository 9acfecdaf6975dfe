using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DrawBoardDialog : MyDialog
{
    // constants
    protected const int DROPPER_INDEX = 4;
    /// <summary>
    /// Number of undo steps kept as PNG files in the temp folder. Older step files are deleted once
    /// more than this many exist.
    /// </summary>
    protected const int MAX_STEPS = 30;

    // for debug use
    protected bool DEBUG_SHOW_AXIS = false;

    // enums
    enum BrushSize
    {
        /// <summary>
        /// Each value is the brush width in texels, so brushSize can be cast to this enum to find
        /// its button index.
        /// </summary>
        SIZE_1 = 1,
        SIZE_2 = 3,
        SIZE_3 = 5,
    }

    // user interface elements
    public GameObject drawingPanel;
    public GameObject gridsPanel;
    public GameObject colorPanel;
    public GameObject[] brushBtns;
    public GameObject btnErase;
    public GameObject btnSaveColor;
    public GameObject btnPrevStep;
    public GameObject btnNextStep;
    public ColorIndicator colorIndicator;

    // gameplay basic properties and variables
    protected Texture2D texture;
    protected GameObject selectedColorBtn;
    protected Color selectedColor = MyColor.black;
    /// <summary>
    /// Brush buttons are 1-based, and index DROPPER_INDEX selects the dropper instead of a size.
    /// </summary>
    protected int selectedBrushIndex = 1;
    protected int brushSize = 1;
    protected int zoomLevel = 1;
    protected Vector2 centerPercent = Vector2.zero;
    protected bool bMouseDown = false;
    protected bool bDragging = false;

    // runtime internal values
    protected Dictionary<Vector2, GameObject> grids;
    protected bool bHasImage;
    protected bool bDidDraw;
    /// <summary>
    /// Last texel handled, so holding the pointer over one texel does not repaint or re-pick it
    /// every frame.
    /// </summary>
    protected int lastDrawX;
    protected int lastDrawY;
    /// <summary>
    /// Current step number. Step N is stored as "N.png" in the temp DrawingBoard folder, and step 0
    /// stands for the saved drawing.
    /// </summary>
    protected int steps;
    /// <summary>
    /// Stays -1 until more than MAX_STEPS steps exist, which lets Prev reach step 0.
    /// </summary>
    protected int minSteps;
    protected int maxSteps;

    // for internal calculations
    protected System.DateTime rightMouseDownTime = System.DateTime.UtcNow;

    // accomodate dragging logic
    private Vector2 draggingOffset = Vector2.zero;

    //-------------------------------------------
    // 3. MonoBehaviour
    //-------------------------------------------

    protected override void Awake()
    {
        base.Awake();

        grids = new Dictionary<Vector2, GameObject>();
        
        // registering callbacks
        colorIndicator.onSetColorCB = new ColorIndicator.OnSetColorDelagte(onIndicatorChangeColor);

        // Change the scale and position of the dialog according to different screen resolution, so that the UI still looks correct with the bigger resolution
        initByResolution();
    }

    protected override void Start()
    {
        base.Start();

        // update brush size
        selectedBrushIndex = TempData.instance.selectedBrushIndex;
        // The brush choice persists between openings through TempData.
        updateSelectedBrushButton(selectedBrushIndex);
        if (selectedColorBtn == null)
        {
            // 'delayProcess' is used to make sure to reset the selected color button AFTER indicator.Start
            MyUtils.delayProcess(0.03f, () => { resetSelectedColorButton(); });
        }

        // show tutorial panel for the first time
        attemptShowTutorialPanel();
    }
    
    protected override void Update()
    {
        base.Update();

        // "Fire1" is mapped to the left mouse button
        if (Input.GetButtonDown("Fire1"))
        {
            // Cleared on press so that the release below only records a step if this stroke
            // changed a texel.
            bMouseDown = true;
            bDidDraw = false;
        }
        else if (Input.GetButtonUp("Fire1"))
        {
            // Release ends the stroke; finishStep turns it into an undo step only if something was
            // drawn.
            bMouseDown = false;

            // update draw stuff
            finishStep();
        }

        // mouse input (desktop)
        if (GameManager.isPlatformSteam() || GameManager.isUnityEditor())
        {
            // Right mouse dragging
            if (Input.GetMouseButtonDown(1))
            {
                OnDrag();

                // Taken on right press so the release can tell a short click from a drag.
                rightMouseDownTime = MyUtils.getNowDate();
            }
            else if (Input.GetMouseButtonUp(1))
            {
                OnDrop();

                // pick color on mouse right click
                double elapsedTime = MyUtils.getElapsedMilliSeconds(rightMouseDownTime);
                // A release within 130 ms counts as a click and picks the color under the pointer.
                // A longer hold was a pan.
                if (elapsedTime < 130)
                {
                    handleWithMouseCurrentPos(true);

                    // change to the brush by size
                    int indexInBtn = getCurrBrushIndexBySize();
                    updateSelectedBrushButton(indexInBtn);
                }
            }
            
            // zooming processing
            if (Input.GetAxis("Mouse ScrollWheel") > 0f)
            {
                processZoomIn();
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
            {
                processZoomOut();
            }
        }
        // touch input (mobile)
        else if (GameManager.isPlatformMobile())
        {
            // Two fingers pan the board, and lifting all fingers ends panning.
            if (Input.touchCount == 2)
            {
                OnDrag();
            }
            else if (Input.touchCount == 0)
            {
                OnDrop();
            }
        }

        // processing dragging movement
        if (bDragging)
        {
            // Panning takes priority, so nothing is drawn while dragging.
            OnDragging();
        }
        else    // process erase / drawing action in dragging movement
        if (bMouseDown && (!scene.isShowingAlertOrConfirm()))
        {
            // Drawing is suppressed while an alert or confirm box is shown.
            handleWithMouseCurrentPos();
        }
    }

    //-------------------------------------------
    // 4. 'draw / pick color' mouse input handling
    //-------------------------------------------

    protected Vector2 getDrawPoint(Vector2 clickPos)
    {
        // Converts a screen point into a texel coordinate. It takes the offset from drawingPanel's
        // position and divides by texel size and dialog scale. For example, an offset of 260 with
        // scaleFactor 10 and dialog scale 1.3 gives texel 20.
        float scaleX = this.transform.localScale.x;
        float scaleY = this.transform.localScale.y;
        float scaleFactor = getScaleFactor();

        Vector3 boundaryPos = drawingPanel.transform.position;
        int resultX = (int)(Mathf.Floor(clickPos.x - boundaryPos.x) / scaleFactor / scaleX);
        int resultY = (int)(Mathf.Floor(clickPos.y - boundaryPos.y) / scaleFactor / scaleY);
        return new Vector2(resultX, resultY);
    }

    protected void handleWithMouseCurrentPos(bool bPickColor = false)
    {
        // find out whether to draw with current mouse position
        Vector3 screenPos = Input.mousePosition;
        // Only points inside the visible display panel count, so the zoomed parts that are panned
        // out of view cannot be touched.
        Rect displayRect = MyUtils.getRectArea(displayPanel);
        // draw / clear when current mouse is inside display panel
        if (displayRect.Contains(screenPos))
        {
            Vector2 drawPos = getDrawPoint(screenPos);
            int x = (int)drawPos.x;
            int y = (int)drawPos.y;

            // make sure (x, y) is unique, so that the same spot wouldn't be processed twice
            if ((x != lastDrawX) || (y != lastDrawY))
            {
                // Picking only reads the texture and never creates a step.
                if ((isDropperSelected()) || (bPickColor))
                {
                    pickAt(x, y);
                }
                else
                {
                    drawAt(x, y);
                }
                lastDrawX = x;
                lastDrawY = y;
            }
        }
    }

    protected void resetSelectedColorButton()
    {
        clearAllColorBlockOutlines();
        doSelectColor(colorIndicator.gameObject);
    }

    protected override void initByResolution()
    {
        // enlarge the dialog on big screens
        Vector2 screenSize = MyUtils.getScreenSize();
        // Screens wider than 2500 enlarge the whole dialog by 1.3. getDrawPoint and
        // updateDrawingPanelPos divide or multiply by this scale.
        if (screenSize.x > 2500f)
        {
            float scale = 1.3f;
            Vector3 newScale = new Vector2(scale, scale);
            this.transform.localScale = newScale;
            targetScale = newScale;
        }
    }
    
    //-------------------------------------------
    // 5. dragging the board to other position
    //-------------------------------------------

    /// <summary>
    /// Called when the user is holding mouse button (or any dragging control) down.
    /// </summary>
    private void OnDrag()
    {
        // The drag starts only once, so repeated calls while two fingers stay down do not reset
        // the offset.
        if (!bDragging)
        {
            Vector3 screenPos = Input.mousePosition;

            // mouse dragging is only effective when pointer is within the display panel
            Rect displayRect = MyUtils.getRectArea(displayPanel);
            if (displayRect.Contains(screenPos))
            {
                Vector3 boundaryPos = drawingPanel.transform.position;
                // Keeping the pointer-to-panel offset means the panel does not jump its origin to
                // the pointer when the drag starts.
                draggingOffset = screenPos - boundaryPos;
                bDragging = true;
            }
        }
    }

    /// <summary>
    /// Called when the user released mouse button (or any dragging control).
    /// </summary>
    private void OnDrop()
    {
        if (bDragging)
        {
            bDragging = false;
        }
    }

    /// <summary>
    /// Called when the user is currently dragging the mouse button (or any dragging control).
    /// </summary>
    private void OnDragging()
    {
        if (bDragging)
        {
            Vector2 mousePos = Input.mousePosition;
            var newBoundaryPos = mousePos - draggingOffset;
            updateDrawingPanelPos(newBoundaryPos);
        }
    }

    /// <summary>
    /// Called when it needed to check current position of the draw area. (maybe out of bounds)
    /// </summary>
    protected virtual void checkDrwaingPanelPos()
    {
        Vector3 curr = drawingPanel.transform.position;
        updateDrawingPanelPos(curr);
    }

    protected virtual void updateDrawingPanelPos(float x, float y)
    {
        updateDrawingPanelPos(new Vector2(x, y));
    }

    /// <summary>
    /// Called when it needed to update draw area's position, mainly for dragging move.
    /// </summary>
    protected virtual void updateDrawingPanelPos(Vector2 targetPos)
    {
        Vector3 displayPos = displayPanel.transform.position;
        Vector2 displaySize = MyUtils.getBoundarySize(displayPanel);
        Vector2 drawPanelSize = MyUtils.getBoundarySize(drawingPanel);
        float scaleX = this.transform.localScale.x;
        float scaleY = this.transform.localScale.y;

        // not sure why we need to multiple the scale,
        // doesn't seem to be needed when calling nguiWidget's 'width' property
        displaySize.x = displaySize.x * scaleX;
        displaySize.y = displaySize.y * scaleY;
        drawPanelSize.x = drawPanelSize.x * scaleX;
        drawPanelSize.y = drawPanelSize.y * scaleY;

        // calc boundaries
        float leftBorder = displayPos.x - (drawPanelSize.x - displaySize.x);
        float bottomBorder = displayPos.y - (drawPanelSize.y - displaySize.y);

        // don't let the imgBoundray move beyond the imgDisplay
        if (targetPos.x < leftBorder)
        {
            targetPos.x = leftBorder;
        }
        else if (targetPos.x > displayPos.x)
        {
            targetPos.x = displayPos.x;
        }
        if (targetPos.y < bottomBorder)
        {
            targetPos.y = bottomBorder;
        }
        else if (targetPos.y > displayPos.y)
        {
            targetPos.y = displayPos.y;
        }
        
        // move the image boundary
        drawingPanel.transform.position = targetPos;
    }

    /// <summary>
    /// The panel size at the current zoom is the display size times zoomLevel (1, 2, 4 or 8).
    /// </summary>
    protected Vector2 getDisplaySize()
    {
        var displaySize = MyUtils.getBoundarySize(displayPanel);
        displaySize.x = displaySize.x * zoomLevel;
        displaySize.y = displaySize.y * zoomLevel;
        return displaySize;
    }

    protected virtual void resetDrwaingPanelSize()
    {
        zoomLevel = 1;
        updateDrawingPanelSize(false);
    }

    protected virtual void resetDrwaingPanelPos()
    {
        drawingPanel.transform.localPosition = Vector2.zero;
    }

    protected virtual void updateDrawingPanelSize(bool bCheck = true)
    {
        Vector3 displayPos = displayPanel.transform.position;

        Vector2 displaySize = MyUtils.getBoundarySize(displayPanel);
        Vector2 displaySizeNew = getDisplaySize();

        // drawingPanel's size is not auto-adjustable, need to set it manually 
        Vector3 originPos = drawingPanel.transform.position;
        drawingPanel.SetSize(displaySizeNew);
        
        // keep the previous focus point on center
        float displayCenterX = displayPos.x + (displaySize.x / 2);
        float displayCenterY = displayPos.y + (displaySize.y / 2);
        float orgCenterX = displaySizeNew.x * centerPercent.x;
        float orgCenterY = displaySizeNew.y * centerPercent.y;
        updateDrawingPanelPos(displayCenterX - orgCenterX, displayCenterY - orgCenterY);
    }

    //-------------------------------------------
    // 6. save / load png
    //-------------------------------------------

    /// <summary>
    /// Detects user input keys.
    /// </summary>
    protected override void detectKeyCode()
    {
        base.detectKeyCode();
    }

    /// <summary>
    /// Called when the dialog should show up.
    /// </summary>
    /// <returns>If the dialog successfully shown / played animation.</returns>
    public virtual bool show()
    {
        if (base.show(MyDialog.AnimationMode.Slide, true))
        {
            // reset steps
            steps = 0;
            minSteps = 0;
            maxSteps = 0;

            // clear steps files
            clearTempFiles();

            // reset buttons
            MyUtils.disableButton(btnPrevStep, false);
            MyUtils.disableButton(btnNextStep, false);

            // restore saved colors
            int childCount = colorPanel.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Color color = GameData.instance.getSavedColor(i);
                // Alpha 0 marks a slot with no saved color, and that button keeps its default.
                if (color.a != 0)
                {
                    updateColorButton(i, color);
                }
            }

            // reset with file
            resetWithOrgFile();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Called when the dialog should hide.
    /// </summary>
    /// <returns>If the dialog successfully hidden / played animation.</returns>
    public override bool hide(AnimationMode mode = AnimationMode.Unknown, bool bPlaySoundEffect = true)
    {
        if (base.hide(mode, bPlaySoundEffect))
        {
            grids.Clear();

            MyUtils.removeAllChildren(drawingPanel);

            // remove temp step files
            clearTempFiles();

            if (texture != null)
            {
                // Texture2D is a native Unity object that garbage collection does not free.
                // getTexture rebuilds it from the sprite on next use.
                Destroy(texture);
                texture = null;
            }

            return true;
        }
        return false;
    }

    private void initTexture()
    {
        Image drawImage = drawingPanel.GetComponent<Image>();
        // This copies from the sprite currently on drawingPanel, so a new sprite must be assigned
        // before this is called.
        texture = MyUtils.readTextureFromSprite(drawImage.sprite);
    }
    
    protected Texture2D getTexture()
    {
        if (texture == null)
        {
            initTexture();
        }
        return texture;
    }

    protected Texture2D createNewTexture()
    {
        return MyUtils.createNewTexture(getOutputImageSize());
    }

    protected virtual void drawAt(int x, int y)
    {
        // must get it from outside function or it's going to much slower
        Vector2 imageSize = getOutputImageSize();

        // get the texture
        var tex = getTexture();
        
        // detect brush size
        int offBegin = (brushSize > 1) ? -(brushSize / 2) : 0;
        int offEnd = (brushSize > 1) ? (brushSize / 2) + 1 : 1;
        for (int i = offBegin; i < offEnd; i++)
        {
            for (int j = offBegin; j < offEnd; j++)
            {
                int newX = x + i;
                int newY = y + j;
                if (newX >= 0 && newX < imageSize.x && newY >= 0 && newY < imageSize.y)
                {
                    // apply the color
                    tex.SetPixel(newX, newY, selectedColor);

                    // Set only when a texel inside the image was written. Erasing writes
                    // Color.clear and still counts.
                    bHasImage = true;
                    bDidDraw = true;
                }
            }
        }

        // Apply(false) uploads without mipmaps. A fresh sprite is built every call so the panel
        // shows the updated texture.
        tex.Apply(false);

        // finally create a sprite instance and assign it to the widget
        Sprite sprite = MyUtils.loadTexture2Sprite(tex, 32);
        MyUtils.changeSprite(drawingPanel, sprite);
    }

    protected virtual Color pickAt(int x, int y)
    {
        Texture2D tex = getTexture();
        return pickAt(x, y, tex);
    }

    protected virtual Color pickAt(int x, int y, Texture2D tex)
    {
        Color color = tex.GetPixel(x, y);
        // Transparent texels leave the indicator unchanged, but the color is still returned.
        if (color.a > 0)
        {
            colorIndicator.setColor(color);
        }
        return color;
    }

    private void clearDraw()
    {
        Texture2D tex = getTexture();
        for (int y = 0; y < tex.height; y++)
        {
            for (int x = 0; x < tex.width; x++)
            {
                tex.SetPixel(x, y, Color.clear);
            }
        }
        tex.Apply(false);

        // finally create a sprite instance and assign it to the widget
        Sprite sprite = MyUtils.loadTexture2Sprite(tex, 32);
        MyUtils.changeSprite(drawingPanel, sprite);
    }

    protected virtual void finish()
    {
        // save changes, do nothing if there is no image
        if (bHasImage)
        {
            saveFile();
        }
        else
        {
            deleteFile();
        }

        hide(MyDialog.AnimationMode.Unknown, true);
    }

    // button callbacks

    /// <summary>
    /// Called when user clicked on the 'Ok' button.
    /// </summary>
    public virtual void doOkay()
    {
        // dragging should not be considered as click
        if (isActuallyDragging())
        {
            return;
        }

        finish();

        // update the display
        if (GameScene.instance != null)
        {
            GameScene.instance.updateDrawingBoard();
        }
    }

    /// <summary>
    /// Called when user clicked on the 'Clear' button.
    /// </summary>
    public virtual void doClear()
    {
        // dragging should not be considered as click
        if (isActuallyDragging())
        {
            return;
        }

        // With bHasImage false, Ok deletes the saved file unless something is drawn afterwards.
        bHasImage = false;

        clearDraw();
        // Clear is its own undo step, so Prev brings back the drawing from before the clear.
        steps++;
        saveTempFile();

        // update buttons state
        updatePrevNextStepButtons();
    }

    /// <summary>
    /// Gets the output (dots) image size.
    /// </summary>
    public virtual Vector2 getOutputImageSize()
    {
        // The image size in texels. The texture, hit-testing, loading and getScaleFactor all
        // depend on it.
        return new Vector2(96f, 72f);
    }

    /// <summary>
    /// Gets the scale factor.
    /// </summary>
    public float getScaleFactor()
    {
        // Screen units per texel, from the width only. For example, a panel 960 wide over 96
        // texels gives 10. getDrawPoint uses this factor for y too, so the panel is expected to
        // keep the image's aspect ratio.
        var displaySize = MyUtils.getBoundarySize(drawingPanel);
        float scaleX = displaySize.x / getOutputImageSize().x;
        return scaleX;
    }

    public virtual string getFilePath()
    {

        return GameManager.getStaticDrawingBoardFilePath();

    }

    protected void deleteFile()
    {
        string filePath = getFilePath();
        if (filePath != null)
        {
            MyUtils.deleteFile(filePath);
        }
    }

    protected void finishStep()
    {
        // Strokes that changed nothing, such as those outside the board, add no step.
        if (bDidDraw)
        {
            steps++;
            saveTempFile();
            updatePrevNextStepButtons();
        }
    }
    
    protected void saveTempFile()
    {
        string dirPath = GameData.getTempDataDirPath() + "/DrawingBoard";
        DirectoryInfo dir = new DirectoryInfo(dirPath);
        if (dir != null)
        {
            if (!dir.Exists)
            {
                dir.Create();
            }
        }
        
        // save the file
        Texture2D texture = getTexture();
        byte[] bytes = texture.EncodeToPNG();
        // Writing "steps.png" overwrites any redo file with the same number.
        string filePath = dirPath + "/" + steps + ".png";
        MyUtils.writeBinaryFile(filePath, bytes);

        // delete obsolete steps
        FileInfo[] fileInfos = dir.GetFiles();
        // For example, after step 31 the files 1..31 exist, so "1.png" is deleted. minSteps then
        // becomes 1 and Prev stops at step 2.
        if (fileInfos.Length > MAX_STEPS)
        {
            filePath = dirPath + "/" + (steps - MAX_STEPS) + ".png"; // only remove the step that the 'Prev button' can no longer reach
            MyUtils.deleteFile(filePath);
        }

        // update steps
        minSteps = steps - MAX_STEPS;
        // Below MAX_STEPS, minSteps is -1 so that Prev can reach step 0, which reloads the saved
        // drawing instead of a temp file.
        if (minSteps < 0)
        {
            minSteps = -1;
        }
        // A new step becomes the newest, so Next cannot reach higher-numbered files left from
        // before.
        maxSteps = steps;
    }

    /// <summary>
    /// Called on both show and hide, so step files never carry over between sessions.
    /// </summary>
    protected void clearTempFiles()
    {
        string dirPath = GameData.getTempDataDirPath() + "/DrawingBoard";
        DirectoryInfo dir = new DirectoryInfo(dirPath);
        if (dir != null)
        {
            if (dir.Exists)
            {
                FileInfo[] fileInfos = dir.GetFiles();

                foreach (FileInfo fileInfo in fileInfos)
                {
                    fileInfo.Delete();
                }
            }
        }
    }

    protected void saveFile()
    {
        string dirPath = GameData.getUserDataDirPath();
        DirectoryInfo dir = new DirectoryInfo(dirPath);
        if (dir != null)
        {
            if (!dir.Exists)
            {
                dir.Create();
            }
        }

        // save the file
        Texture2D texture = getTexture();
        byte[] bytes = texture.EncodeToPNG();

        // save as PNG
        string filePath = getFilePath();
        if (filePath != null)
        {
            MyUtils.writeBinaryFile(filePath, bytes);
        }
        else
        {
            logWarning("filePath is null!");
        }
    }

    protected Texture2D loadFile()
    {
        string fileName = getFilePath();
        return loadFile(fileName);
    }

    protected Texture2D loadTempFile(string fileName)
    {
        // load previous with the name of previous steps
        string dirPath = GameData.getTempDataDirPath() + "/DrawingBoard";
        string filePath = dirPath + "/" + fileName;
        return loadFile(filePath);
    }

    protected Texture2D loadFile(string filePath)
    {
        if (filePath != null)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists)
            {
                byte[] bytes = MyUtils.readBinaryFile(filePath);
                var imageSize = getOutputImageSize();
                var tex = new Texture2D((int)imageSize.x, (int)imageSize.y, TextureFormat.ARGB32, false);
                // LoadImage replaces the texture's size and contents with those of the PNG. Point
                // filtering keeps texels sharp when zoomed.
                tex.LoadImage(bytes);
                tex.filterMode = FilterMode.Point;
                tex.Apply(false);
                return tex;
            }
            else
            {
                log("file info doesn't exist!");
            }
        }
        else
        {
            log("filePath is null!");
        }
        // Returns null for a null path or a missing file, and callers substitute a blank texture.
        return null;
    }
    
    //-------------------------------------------
    // 8. color picker
    //-------------------------------------------
    
    public void doSaveColor()
    {
        if (colorIndicator != null)
        {
            Color color = colorIndicator.getColor();

            // update button
            int selectedColorIndex = getSelectedColorIndex();
            // Saving needs a palette button selected. Erase (-2) or the indicator (-1) make
            // updateColorButton fail with a growl, and nothing is stored.
            bool bSuccess = updateColorButton(selectedColorIndex, color);
            if (bSuccess)
            {
                selectedColor = color;

                // saving the new color to user data
                GameData.instance.saveColor(selectedColorIndex, color);
            }
        }
        else
        {
            logWarning("cannot get the color indicator!");
        }
    }

    // return -2 when erase is selected, -1 in case dropper or indicator is selected
    public int getSelectedColorIndex()
    {
        if (selectedColorBtn == btnErase)
        {
            return -2;
        }

        // find out which color is selected
        int index = 0;
        // The index is the child order in colorPanel, the same slot order show() uses to restore
        // saved colors.
        foreach (Transform panelTran in colorPanel.transform)
        {
            if (selectedColorBtn == panelTran.gameObject)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    public GameObject getColorButtonByIndex(int index)
    {
        if ((index >= 0) && (index < colorPanel.transform.childCount))
        {
            return colorPanel.transform.GetChild(index).gameObject;
        }
        else
        {
            logWarning("index beyond range! " + index);
        }
        return null;
    }

    private bool updateColorButton(int index, Color color)
    {
        GameObject btn = getColorButtonByIndex(index);
        if (btn != null)
        {
            MyUtils.setColor(btn, color);
            return true;
        }
        else
        {
            scene.growl("S_GROWL_CHOOSE_COLOR_BUTTON_FIRST", -1f);
            return false;
        }
    }
    
    private void onIndicatorChangeColor(Color color)
    {
        // Indicator edits change the brush color only while the indicator itself is the selected
        // color.
        if (selectedColorBtn == colorIndicator.gameObject)
        {
            selectedColor = color;
        }
    }

    //-------------------------------------------
    // 9. buttons callbacks
    //-------------------------------------------

    private void retrieveCenterPercent()
    {
        // apply zoom in
        Vector2 displayPos = displayPanel.transform.position;
        Vector2 displaySize = MyUtils.getBoundarySize(displayPanel);
        Vector2 drawingPos = drawingPanel.transform.position;
        // This uses the zoom level before it changes, so zooming must call it before altering
        // zoomLevel. For example, a display center 200 units right of the panel origin on an
        // 800-wide panel gives 0.25.
        Vector2 drawingSize = getDisplaySize();
        float displayCenterX = displayPos.x + (displaySize.x / 2);
        float displayCenterY = displayPos.y + (displaySize.y / 2);
        float orgCenterX = displayCenterX - drawingPos.x;
        float orgCenterY = displayCenterY - drawingPos.y;
        float centerPercentX = orgCenterX / drawingSize.x;
        float centerPercentY = orgCenterY / drawingSize.y;
        centerPercent = new Vector2(centerPercentX, centerPercentY);
    }

    public void doZoomIn()
    {
        SoundManager.play("beep");
        processZoomIn();
    }

    public void doZoomOut()
    {
        SoundManager.play("beep");
        processZoomOut();
    }

    public void processZoomIn()
    {
        // Zoom doubles up to 8, so the levels are 1, 2, 4 and 8.
        if (zoomLevel < 8)
        {
            retrieveCenterPercent();
            zoomLevel = zoomLevel * 2;
            updateDrawingPanelSize();
        }
        // show tip
        if (zoomLevel == 2)
        {
            // The drag tip appears whenever the zoom is 2 after this call, while its shown count
            // is below 3.
            var key = GameManager.isPlatformSteam() ? "S_GROWL_DRAWING_HOW_TO_DRAG_PC" : "S_GROWL_DRAWING_HOW_TO_DRAG";
            var count = GameData.instance.getTipCount(key);
            if (count < 3)
            {
                scene.growl(key, 5f);
                GameData.instance.increaseTipCount(key, 99);
            }
            
        }
    }

    public void processZoomOut()
    {
        if (zoomLevel > 1)
        {
            retrieveCenterPercent();
            zoomLevel = zoomLevel / 2;
            updateDrawingPanelSize();
        }
    }

    public void doErase()
    {
        // Erase cannot be chosen while the dropper brush is active, and an error sound plays
        // instead.
        if (isDropperSelected())
        {
            SoundManager.playError();
        }
        else
        {
            doSelectColor(btnErase);
        }
    }
    
    public void doSelectColor()
    {
        GameObject btn = MyUtils.getSelectedGUI();
        doSelectColor(btn);
    }

    public void doSelectColor(GameObject btn)
    {
        if (btn != null)
        {
            selectedColorBtn = btn;

            // save it for easier usage
            if (btn == colorIndicator.gameObject)
            {
                selectedColor = colorIndicator.getColor();
            }
            else if (btn == btnErase)
            {
                // Erase paints Color.clear, which makes texels transparent.
                selectedColor = Color.clear;
            }
            else
            {
                selectedColor = btn.GetComponent<Image>().color;
            }

            // update UI highlight
            clearAllColorBlockOutlines();
            showOutlineOnColorBlock(btn);
        }
    }

    public void doSelectBrushSize()
    {
        // dragging should not be considered as click
        if (isActuallyDragging())
        {
            return;
        }

        GameObject btn = MyUtils.getSelectedGUI();
        var value = btn.GetComponent<MyCustValue>();
        if (value != null)
        {
            // num1 holds the 1-based brush index of the button.
            int index = value.num1;
            updateSelectedBrushButton(index); // update visual appearance
        }
        else
        {
            logWarning("there is no MyCustValue component!");
        }
    }

    public bool isDropperSelected()
    {
        return (selectedBrushIndex == DROPPER_INDEX);
    }

    // callback, do not rename function
    public virtual void doPickColor()
    {
        // dragging should not be considered as click
        if (isActuallyDragging())
        {
            return;
        }

        updateSelectedBrushButton(DROPPER_INDEX); // update visual appearance
    }
    
    private void updateSelectedBrushButton(int index)
    {
        // update UI by showing highlight, and update brush size accordingly
        int buttonIndex = 0;
        foreach (GameObject brushBtn in brushBtns)
        {
            // Incremented before the compare so buttons match the 1-based brush index and hotkeys.
            buttonIndex++;
            Transform border = brushBtn.transform.Find("Border");

            // setting visual appearance
            border.gameObject.SetActive(buttonIndex == index);
        }

        // save index to selectedBrushIndex
        selectedBrushIndex = TempData.instance.selectedBrushIndex = index;

        // update the size as well
        updateBrushSize();
    }

    private void updateBrushSize()
    {
        // Indexes outside 1..3, such as the dropper, keep the previous brushSize. This lets
        // getCurrBrushIndexBySize return to the last size.
        switch (selectedBrushIndex)
        {
            case 1: brushSize = 1; break;
            case 2: brushSize = 3; break;
            case 3: brushSize = 5; break;
        }
    }

    private int getCurrBrushIndexBySize()
    {
        // Falls back to button 1 if brushSize is not one of the BrushSize values.
        int index = 1;

        BrushSize currBrushIndex = (BrushSize)brushSize;
        switch (currBrushIndex)
        {
            case BrushSize.SIZE_1: index = 1; break;
            case BrushSize.SIZE_2: index = 2; break;
            case BrushSize.SIZE_3: index = 3; break;
        }

        return index;
    }

    protected void clearAllColorBlockOutlines()
    {
        // hide the predefined indicator outline frame
        hideIndicatorOutline();

        // remove any outline component on erase button
        hideOutlineOnColorBlock(btnErase);

        // remove color button outlines
        foreach (Transform panelTran in colorPanel.transform)
        {
            hideOutlineOnColorBlock(panelTran.gameObject);
        }
    }

    protected void hideOutlineOnColorBlock(GameObject block)
    {
        Outline outline = block.GetComponent<Outline>();
        if (outline)
        {
            // Unity's Destroy removes the component at the end of the frame, not immediately.
            Destroy(outline);
        }
    }

    protected void showOutlineOnColorBlock(GameObject block)
    {
        if (block == colorIndicator.gameObject)
        {
            showIndicatorOutline();
        }
        else
        {
            // create new component
            Outline outline = block.AddComponent<Outline>();
            outline.effectColor = MyColor.yellow;
            outline.effectDistance = new Vector2(3, -3);
        }
    }

    public void showIndicatorOutline()
    {
        // find the child 'ColorIndicatorOutline' and show it
        GameObject indicatorOutline = colorIndicator.transform.parent.Find("ColorIndicatorOutline").gameObject;
        MyUtils.setColor(indicatorOutline, MyColor.yellow);
        indicatorOutline.SetActive(true);
    }

    public void hideIndicatorOutline()
    {
        // find the child 'ColorIndicatorOutline' and hide it
        GameObject indicatorOutline = colorIndicator.transform.parent.Find("ColorIndicatorOutline").gameObject;
        indicatorOutline.SetActive(false);
    }

    // return result texture through 'onComplete' callback
    protected void generateDisplayPanelTexture(CaptureScreenshot.OutputTextureCallback callback)
    {
        if (displayPanel != null)
        {
            if (displayPanel.activeInHierarchy)
            {
                CaptureScreenshot capture = displayPanel.GetComponent<CaptureScreenshot>();
                if (capture != null)
                {
                    capture.outputTexturCB = callback;
                    capture.takeScreenshot();
                }
                else
                {
                    logWarning("there is no CaptureScreenshot component!");
                }
            }
            else
            {
                logWarning("displayPanel is not active or null!");
            }
        }
        else
        {
            logWarning("displayPanel is not active or null!");
        }
    }

    //-------------------------------------------
    // 10. tutorial
    //-------------------------------------------

    private void attemptShowTutorialPanel()
    {
        // detail process
        if (tutorialPanel != null)
        {
            if (!tutorialPanel.activeInHierarchy)
            {
                string mapName = "DrawBoardDialog_Tutorial";
                int mapTipCount = GameData.instance.getTipCount(mapName);
                // The tutorial shows only the first time, and the count is raised before it is
                // shown.
                if (mapTipCount < 1)
                {
                    // update data
                    GameData.instance.increaseTipCount(mapName, 99);

                    // process
                    showTutorialPanel();

                    // no instruction comment when not on Steam
                    if (!GameManager.isPlatformSteam())
                    {
                        var commentBubble = tutorialPanel.transform.Find("Comment");
                        commentBubble.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
    
    //-------------------------------------------
    // 11. hotkeys
    //-------------------------------------------

    protected override void showHotKeys()
    {
        base.showHotKeys();

        // brushes
        int index = 0;
        foreach (GameObject brushBtn in brushBtns)
        {
            string hotkey = (index + 1).ToString(); // brush index is 1-based
            MyUtils.showHotKey(brushBtn.gameObject, hotkey, bShowingHotkey);
            index++;
        }

        // erase
        MyUtils.showHotKey(btnErase, "E", bShowingHotkey);

        // color indicator
        MyUtils.showHotKey(colorIndicator.gameObject, "Tab", bShowingHotkey);
    }

    //-------------------------------------------
    // 12. get / load previous / next steps
    //-------------------------------------------

    //update buttons state
    private void updatePrevNextStepButtons()
    {
        // Prev stays enabled while the previous step still has a file or is step 0. Next stays
        // enabled while redo steps exist.
        if (steps > (minSteps + 1))
        {
            MyUtils.enableButton(btnPrevStep, false);
        }
        else
        {
            MyUtils.disableButton(btnPrevStep, false);
        }

        if (steps < maxSteps)
        {
            MyUtils.enableButton(btnNextStep, false);
        }
        else
        {
            MyUtils.disableButton(btnNextStep, false);
        }
    }

    public void doPrevStep()
    {
        if (steps > (minSteps + 1))
        {
            steps--;
            updatePrevNextStepButtons();

            // back to first step
            if (steps <= 0)
            {
                // Step 0 has no temp file, so it reloads the saved drawing.
                resetWithOrgFile();
            }
            else
            {
                string fileName = steps + ".png";
                updateWithTempFile(fileName);
            }
        }
        else
        {
            log("has reached the minimum steps.");
        }
    }

    public void doNextStep()
    {
        if (steps < maxSteps)
        {
            steps++;
            updatePrevNextStepButtons();

            string fileName = steps + ".png";
            updateWithTempFile(fileName);
        }
        else
        {
            log("has reached the maximum steps.");
        }
    }

    private void resetWithOrgFile()
    {
        // load original
        Texture2D tex2D = loadFile();
        Dictionary<Vector2, Color> pixels = new Dictionary<Vector2, Color>();

        // bHasImage reflects whether a saved file was loaded. A missing file gives a blank texture
        // that counts as empty.
        bHasImage = (tex2D != null);
        if (tex2D == null)
        {
            tex2D = createNewTexture();
        }

        // The sprite must be assigned before initTexture, which copies the texture from it.
        Sprite sprite = MyUtils.loadTexture2Sprite(tex2D, 32);
        MyUtils.changeSprite(drawingPanel, sprite);

        // reset panel to default pos and size
        resetDrwaingPanelSize();
        resetDrwaingPanelPos();

        // reset texture cache
        initTexture();
    }

    private void updateWithTempFile(string fileName)
    {
        // load the step file
        Texture2D tex2D = loadTempFile(fileName);
        Dictionary<Vector2, Color> pixels = new Dictionary<Vector2, Color>();

        // A missing step file loads as blank and counts as empty.
        bHasImage = (tex2D != null);
        if (tex2D == null)
        {
            tex2D = createNewTexture();
        }

        Sprite sprite = MyUtils.loadTexture2Sprite(tex2D, 32);
        MyUtils.changeSprite(drawingPanel, sprite);

        // reset panel to default pos and size
        resetDrwaingPanelSize();
        resetDrwaingPanelPos();

        // reset texture cache
        initTexture();
    }
}
