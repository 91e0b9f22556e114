/*
 * Sets up one level button on the level-select screen and passes its clicks to the controller. The
 * controller calls InitializeBunny once per button with the pack, the level and the highest
 * cleared level before it. That call stores Pack and Level, rewires the click listener and picks
 * one of three looks: cleared, with a sprite chosen by dust progress; next playable, with its
 * unlock effect; or locked and not interactable. A click hands Pack and Level back to the
 * controller's ClickBunny, which loads that level.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Button))]
public class LevelSelectBunnyButton : MonoBehaviour
{
    /// <summary>
    /// Zero-based pack index, set only by InitializeBunny and read by isRowAvailable and
    /// ClickBunny.
    /// </summary>
    public int Pack
    {
        get;
        private set;
    }
    public int Level
    {
        get;
        private set;
    }

    private LevelSelectController levelSelectController;
    /// <summary>
    /// Locked buttons are drawn partly transparent (0.75 alpha for the image, 0.5 for the number),
    /// while unlocked ones are fully opaque.
    /// </summary>
    private static Color BunnyLockedColor = new Color(1, 1, 1, 0.75f);
    private static Color BunnyUnlockedColor = new Color(1, 1, 1, 1);
    private static Color BunnyLockedTextColor = new Color(0, 0, 0, 0.5f);
    private static Color BunnyUnlockedTextColor = new Color(0, 0, 0, 1);

    public void InitializeBunny(LevelSelectController controller, int pack, int level, int lastBeatenLevel)
    {
        Button button = GetComponent<Button>();
        Image image = GetComponent<Image>();
        Text text = GetComponentInChildren<Text>();
        GameObject unlockedEffect = Utilities.GetChildWithName(gameObject, controller.BunnyUnlockedEffectName);
        int dustProgress = GameState.Singleton.GetDustProgressForLevel(pack, level);
        this.Pack = pack;
        this.Level = level;
        this.levelSelectController = controller;

        // Clearing first stops repeated initialisation of the same button from stacking listeners,
        // which would fire ClickBunny more than once per click.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(ClickBunny);

        // Levels are zero-based internally, so level 0 is labelled 1.
        text.text = (level + 1).ToString();
        // the button has already been cleared
        if (level <= lastBeatenLevel)
        {
            button.interactable = true;
            unlockedEffect.SetActive(false);
            image.color = BunnyUnlockedColor;
            text.color = BunnyUnlockedTextColor;
            // A dust progress outside 1 to 3 leaves whatever sprite the button already had.
            if (dustProgress == 1)
            {
                image.sprite = controller.BunnyButton1;
            }
            else if (dustProgress == 2)
            {
                image.sprite = controller.BunnyButton2;
            }
            else if (dustProgress == 3)
            {
                image.sprite = controller.BunnyButton3;
            }
        }
        // this is the first active button
        else if (level == lastBeatenLevel + 1 && isRowAvailable())
        {
            // Example: with lastBeatenLevel 4, level 5 lands here only if its row is available. A
            // pack with nothing cleared passes -1, which makes level 0 the playable one.
            button.interactable = true;
            unlockedEffect.SetActive(true);
            image.sprite = controller.BunnyButtonUnlocked;
            image.color = BunnyUnlockedColor;
            text.color = BunnyUnlockedTextColor;
        }
        // the button is not cleared
        else
        {
            button.interactable = false;
            unlockedEffect.SetActive(false);
            image.sprite = controller.BunnyButtonLocked;
            image.color = BunnyLockedColor;
            text.color = BunnyLockedTextColor;
        }
    }

    /// <summary>
    /// A row is playable when the patron pack is owned, when the pack is index 0, or when it is
    /// pack 1 at level index 3 or below. In every case the pack must also pass
    /// ShouldPackBeUnlocked. For example, pack 1 level 4 without the patron pack is unavailable.
    /// </summary>
    private bool isRowAvailable()
    {
        bool retVal = IAPManager.Singleton.DoWeOwnPatronPack(); ;
        retVal = retVal || (Pack < 1);
        retVal = retVal || ((Pack == 1) && (Level <= 3));
        retVal = retVal && GameState.Singleton.ShouldPackBeUnlocked(Pack);
        return retVal;
    }

    public void ClickBunny()
    {
        levelSelectController.ClickBunny(Pack, Level);
    }
}
