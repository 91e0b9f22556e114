/*
 * Holds a level's look and applies its floor texture to the given grid.
 */
using UnityEngine;

public class LevelTheme : MonoBehaviour
{
    public Sprite OutsideColor;
    public Texture FloorTexture;

    public void SetLevelTheme(GridManager grid)
    {
        grid.SetFloorTexture(FloorTexture);
    }
}
