/*
 * Lets the player recolor six parts of the shop from a color picker and commit the result. show
 * loads the six stored colors into fields and tints each panel. Pressing a panel selects it and
 * opens the picker; each picker change tints the selected panel and, through the panel's name,
 * updates the matching field. Reset tints all six panels with the default colors the same way.
 * Only doOkay writes the fields to GameData and asks the game scene to redraw, so closing any
 * other way leaves the stored colors unchanged, and the next show reloads them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DesignShopDialog : MyDialog
{
    public GameObject wallPanel;
    public GameObject floorPanel;
    public GameObject innerFloorPanel;
    public GameObject doorPanel;
    public GameObject cabinetPanel;
    public GameObject depositoryPanel;
    public GameObject colorPicker;
    public ColorIndicator colorIndicator;
    public GameObject btnOkay;
    public GameObject btnReset;

    /// <summary>
    /// Working copies of the colors, updated by updatePanelDisplayColor and written to GameData
    /// only in doOkay.
    /// </summary>
    private Color wallColor;
    private Color floorColor;
    private Color innerFloorColor;
    private Color doorColor;
    private Color cabinetColor;
    private Color depositoryColor;

    private GameObject selectedPanel;
    /// <summary>
    /// Becomes true on the first change since show, so enableOkayButton acts only once per opening.
    /// </summary>
    private bool bDidChange;
    
    private Color selectedColor = MyColor.white;

    public DesignShopDialog()
    {
    }

    protected override void Awake() {
        base.Awake();
        // Picker changes arrive through this callback.
        colorIndicator.onSetColorCB = onIndicatorChangeColor;
    }

    public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true) {
        initText();
        
        if (base.show(mode, bPlaySoundEffect)) {
            selectedColor = MyColor.white;
            
            // A panel left highlighted from an earlier opening is restored and deselected, so the
            // picker starts with nothing selected.
            if (selectedPanel != null) {
                restorePanel(selectedPanel);
                selectedPanel = null;
            }
            
            wallColor = GameData.instance.getWallColor();
            floorColor = GameData.instance.getFloorColor();
            innerFloorColor = GameData.instance.getInnerFloorColor();
            doorColor = GameData.instance.getDoorColor();
            cabinetColor = GameData.instance.getCabinetColor();
            depositoryColor = GameData.instance.getDepositoryColor();

            updatePanelDisplayColor(wallPanel, wallColor);
            updatePanelDisplayColor(floorPanel, floorColor);
            updatePanelDisplayColor(innerFloorPanel, innerFloorColor);
            updatePanelDisplayColor(doorPanel, doorColor);
            updatePanelDisplayColor(cabinetPanel, cabinetColor);
            updatePanelDisplayColor(depositoryPanel, depositoryColor);

            bDidChange = false;
            // Okay stays disabled until a color change or a reset.
            disableOkayButton();

            colorPicker.SetActive(false);
            
            return true;
        }

        return false;
    }

    private void disableOkayButton() {
        MyUtils.disableButton(btnOkay);
    }

    private void enableOkayButton() {
        if (bDidChange == false) {
            bDidChange = true;
            MyUtils.enableButton(btnOkay);
        }
    }

    private void onIndicatorChangeColor(Color color) {
        selectedColor = color;
        
        // With no panel selected, the picked color is only remembered; nothing is tinted and Okay
        // is left as it was.
        if (selectedPanel != null) {
            updatePanelDisplayColor(selectedPanel, color);
            enableOkayButton();
        }
    }

    public void doSelectPanel() {
        // The clicked GUI object becomes the selected panel. It must have Color Block and Image
        // children, and one of the six panel names, for its color to be saved.
        var btn = MyUtils.getSelectedGUI();
        if (selectedPanel != null) {
            restorePanel(selectedPanel);
        }
        
        selectedPanel = btn;
        highlightPanel(selectedPanel);
        colorPicker.SetActive(true);
    }

    public void doOkay() {
        SoundManager.playClickButton();
        var id = getPanelDisplayColor(wallPanel);

        GameData.instance.setWallColor(wallColor);
        GameData.instance.setFloorColor(floorColor);
        GameData.instance.setInnerFloorColor(innerFloorColor);
        GameData.instance.setDoorColor(doorColor);
        GameData.instance.setCabinetColor(cabinetColor);
        GameData.instance.setDepositoryColor(depositoryColor);

        // The scene redraw runs only when a game scene exists; the colors are stored either way.
        if (GameScene.instance != null) {
            GameScene.instance.updateShopDesign();
        }

        hide();
    }

    public void doReset() {
        SoundManager.playClickButton();
        updatePanelDisplayColor(wallPanel, Const.SHOP_WALL_COLOR);
        updatePanelDisplayColor(floorPanel, Const.SHOP_FLOOR_COLOR);
        updatePanelDisplayColor(innerFloorPanel, Const.SHOP_INNER_FLOOR_COLOR);
        updatePanelDisplayColor(doorPanel, Const.SHOP_DOOR_COLOR);
        updatePanelDisplayColor(cabinetPanel, Const.SHOP_CABINET_COLOR);
        updatePanelDisplayColor(depositoryPanel, Const.SHOP_DEPOSITORY_COLOR);
        
        enableOkayButton();
    }

    private void highlightPanel(GameObject panel) {
        // Highlighting sets the panel's opacity to the ANIM_DURATION_SLIDE value, and restorePanel
        // sets it back to 0.
        MyUtils.setOpacity(panel, ANIM_DURATION_SLIDE);
    }

    private void restorePanel(GameObject panel) {
        MyUtils.setOpacity(panel, 0f);
    }

    private void updatePanelDisplayColor(GameObject panel, Color color) {
        var colorObj = panel.transform.Find("Color Block").gameObject;
        var image = panel.transform.Find("Image").gameObject;

        MyUtils.setColor(colorObj, color);
        MyUtils.setColor(image, color);

        // The field is chosen by the panel's GameObject name; a panel with any other name is
        // tinted, but its color is not kept and so is never saved.
        if (panel.name == "Wall Panel") {
            wallColor = color;
        }
        else if (panel.name == "Floor Panel") {
            floorColor = color;
        }
        else if (panel.name == "Inner Floor Panel") {
            innerFloorColor = color;
        }
        else if (panel.name == "Door Panel") {
            doorColor = color;
        }
        else if (panel.name == "Cabinet Panel") {
            cabinetColor = color;
        }
        else if (panel.name == "Depository Panel") {
            depositoryColor = color;
        }
    }

    private Color getPanelDisplayColor(GameObject panel) {
        var colorObj = panel.transform.Find("Color Block").gameObject;
        return MyUtils.getColor(colorObj);
    }
}
