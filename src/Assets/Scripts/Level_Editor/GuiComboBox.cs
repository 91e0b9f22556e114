using System;
using UnityEngine;

/// <summary>
/// An immediate-mode combo box. Show must be called on every OnGUI pass to draw it and to receive
/// clicks.
/// </summary>
public class GuiComboBox
{
    /// <summary>
    /// The maximum number of items shown.
    /// </summary>
    private const int MaxItemsShown = 15;

    /// <summary>
    /// Force this intance to unshow it's list.
    /// </summary>
    private static bool forceToUnShow = false;

    /// <summary>
    /// Used to verify is the button clicked.
    /// </summary>
    private bool isClickedComboButton = false;

    /// <summary>
    /// Store the selected Item index.
    /// </summary>
    private int selectedItemIndex = 0;

    /// <summary>
    /// Rect for the button. The start point doesn't matter but size does.
    /// </summary>
    private Rect rect;

    /// <summary>
    /// Content for the button.
    /// </summary>
    private GUIContent buttonContent;

    /// <summary>
    /// Content for the list. One GUIContent is one option.
    /// </summary>
    private GUIContent[] listContent;

    /// <summary>
    /// The style for the button.
    /// </summary>
    private string buttonStyle;

    /// <summary>
    /// The style for the combo box, generally a box element.
    /// </summary>
    private string boxStyle;

    /// <summary>
    /// The Style for the list element.
    /// </summary>
    private GUIStyle listStyle;

    /// <summary>
    /// Initializes a new instance of the <see cref="GuiComboBox"/> class.
    /// </summary>
    /// <param name="rect">Rect.</param>
    /// <param name="buttonText">Button text.</param>
    /// <param name="listContent">List content.</param>
    /// <param name="listStyle">List style.</param>
    public GuiComboBox(Rect rect, string buttonText, GUIContent[] listContent, GUIStyle listStyle) : this(rect, new GUIContent(buttonText), listContent, "button", "box", listStyle) {}

    /// <summary>
    /// Initializes a new instance of the <see cref="GuiComboBox"/> class.
    /// </summary>
    /// <param name="rect">Rect.</param>
    /// <param name="buttonContent">Button content.</param>
    /// <param name="listContent">List content.</param>
    /// <param name="listStyle">List style.</param>
    public GuiComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle): this(rect, buttonContent, listContent, "button", "box", listStyle) {}

    /// <summary>
    /// Initializes a new instance of the <see cref="GuiComboBox"/> class.
    /// </summary>
    /// <param name="rect">Rect.</param>
    /// <param name="buttonText">Button text.</param>
    /// <param name="listContent">List content.</param>
    /// <param name="buttonStyle">Button style.</param>
    /// <param name="boxStyle">Box style.</param>
    /// <param name="listStyle">List style.</param>
    public GuiComboBox(Rect rect, string buttonText, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle) : this(rect, new GUIContent(buttonText), listContent, buttonStyle, boxStyle, listStyle) {}

    /// <summary>
    /// The scroll view vector.
    /// </summary>
    private Vector2 scrollViewVector = Vector2.zero;

    /// <summary>
    /// Initializes a new instance of the <see cref="GuiComboBox"/> class.
    /// </summary>
    /// <param name="rect">The start position and size of the combo box.</param>
    /// <param name="buttonContent">The button content.</param>
    /// <param name="listContent">The GUIContent array to refer when selecting.</param>
    /// <param name="buttonStyle">The buttons GUIStyle.</param>
    /// <param name="boxStyle">The box(ComboBox Body) GUIStyle.</param> 
    /// <param name="listStyle">The list(Label) GUIStyle.</param> 
    public GuiComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle)
    {
        // listContent must be non-empty, because Show and SwitchIndex index into it.
        this.rect = rect;
        this.buttonContent = buttonContent;
        this.listContent = listContent;
        this.buttonStyle = buttonStyle;
        this.boxStyle = boxStyle;
        this.listStyle = listStyle;
    }


    /// <summary>
    /// Shared by all instances. It holds the control ID of the last clicked combo button and is -1
    /// until the first click. Control IDs depend on GUI call order, so that order has to stay the
    /// same between passes.
    /// </summary>
    private static int useControlID = -1;
    /// <summary>
    /// Show the combo box list.
    /// </summary>
    /// <returns>The selected item index.</returns>  
    public int Show()
    {
        // Notice: In RPG games, the menu always appear. In this case, repeatly clicking the button will
        // cause the Combo box to be dismissed and shown. So It needs to use a forceToUnShow flag.
        if (forceToUnShow)
        {
            forceToUnShow = false;
            isClickedComboButton = false;
        }

        bool done = false;
        int controlID = GUIUtility.GetControlID(FocusType.Passive);

        switch (Event.current.GetTypeForControl(controlID))
        {
            // Any mouse release while the list is open closes it at the end of this call. This
            // includes a click on the button itself, which is how a second click toggles the list
            // shut.
            case EventType.MouseUp:
                if (isClickedComboButton)
                {
                    done = true;
                }
                break;
            default:
                break;
        }

        if (GUI.Button(rect, buttonContent, buttonStyle))
        {
            if (useControlID == -1)
            {
                useControlID = controlID;
                isClickedComboButton = false;
            }

            // A different combo button than last time was clicked. The static flag then makes the
            // next Show on any instance close that instance's list.
            if (useControlID != controlID)
            {
                forceToUnShow = true;
                useControlID = controlID;
            }

            isClickedComboButton = true;
        }

        if (isClickedComboButton)
        {
            // Calculation of the list.
            float itemHeight = listStyle.CalcHeight(listContent[0], 1.0f);
            // Row height comes from the first item. The list gets five extra rows of slack: 20
            // items at 18px give 450.
            float listHeight = itemHeight * (listContent.Length + 5);
            Rect listRect = new Rect(rect.x, rect.y + itemHeight, rect.width, listHeight);
            // The viewport shows at most 15 rows and the rest scroll. 20 items at 18px give a
            // 270px viewport.
            int itemShow = Math.Min(listContent.Length, GuiComboBox.MaxItemsShown);
            scrollViewVector = GUI.BeginScrollView(new Rect(rect.x, rect.y + rect.height, rect.width * 1.05f, itemHeight * itemShow), scrollViewVector, new Rect(rect.x, rect.y, rect.width, listHeight + (rect.height)), false, false);
            // Start draw box and list.
            GUI.Box(new Rect(rect.x, rect.y, rect.width, listHeight + (rect.height)), string.Empty, boxStyle);
            int newSelectedItemIndex = GUI.SelectionGrid(listRect, selectedItemIndex, listContent, 1, listStyle);

            if (newSelectedItemIndex != selectedItemIndex)
            {
                selectedItemIndex = newSelectedItemIndex;
                // The button label follows the chosen item.
                buttonContent = listContent[selectedItemIndex];
                done = true;
            }

            GUI.EndScrollView();
        }

        if (done)
        {
            isClickedComboButton = false;
        }

        return SelectedItemIndex;
    }

    public void SwitchIndex(int index) {
        // Out-of-range indexes are clamped to the last or first item.
        selectedItemIndex = Mathf.Clamp(index, 0, listContent.Length - 1);
        buttonContent = listContent[selectedItemIndex];
    }

    public int SelectedItemIndex {
        get {
            return selectedItemIndex;
        }
    }
}
