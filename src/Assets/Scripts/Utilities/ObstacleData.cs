/*
 * Holds obstacle sprites assigned in the inspector, grouped by obstacle length: one tile, two,
 * three, and longer than three. Each length group has an end piece for each compass side plus a
 * horizontal and a vertical middle piece. The Get methods map a length to the right group. Lengths
 * below 2 log an error and return null, because the one-tile sprites are chosen by orientation
 * through GetSingle. ShouldFlip reports separately whether a vertical piece is mirrored.
 */
using UnityEngine;

public class ObstacleData : MonoBehaviour
{
    //single sprite
    public Sprite ObstacleSingleH;
    
    public Sprite ObstacleSingleV;
    //size == 2
    public Sprite Obstacle2N;
    public Sprite Obstacle2S;
    public Sprite Obstacle2E;
    public Sprite Obstacle2W;
    public Sprite Obstacle2HorizontalMid;
    public Sprite Obstacle2VerticalMid;
    //size == 3
    public Sprite Obstacle3N;
    public Sprite Obstacle3S;
    public Sprite Obstacle3E;
    public Sprite Obstacle3W;
    public Sprite Obstacle3HorizontalMid;
    public Sprite Obstacle3VerticalMid;

    //size > 3
    public Sprite ObstacleLongN;
    public Sprite ObstacleLongS;
    public Sprite ObstacleLongE;
    public Sprite ObstacleLongW;
    public Sprite ObstacleLongHorizontalMid;
    public Sprite ObstacleLongVerticalMid;

    /// <summary>
    /// Returns true only for vertical obstacles of length three or more. Length two, single tiles
    /// and any other size are never flipped.
    /// </summary>
    public bool ShouldFlip(bool vertical, int size)
    {
        bool flip = false;
        if (size == 3)
        {
            flip = vertical;
        }
        else if (size > 3)
        {
            flip = vertical;
        }
        return flip;
    }

    /// <summary>
    /// A size of 2 or 3 has its own sprite, and every size from 4 up shares the Long sprite. So
    /// size 7 returns ObstacleLongN and size 1 returns null after logging.
    /// </summary>
    public Sprite GetN(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2N;
        }
        else if (size == 3)
        {
            return Obstacle3N;
        }
        else
        {
            return ObstacleLongN;
        }
    }

    /// <summary>
    /// Same size mapping as GetN, for the south end.
    /// </summary>
    public Sprite GetS(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2S;
        }
        else if (size == 3)
        {
            return Obstacle3S;
        }
        else
        {
            return ObstacleLongS;
        }
    }

    /// <summary>
    /// Same size mapping as GetN, for the east end.
    /// </summary>
    public Sprite GetE(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2E;
        }
        else if (size == 3)
        {
            return Obstacle3E;
        }
        else
        {
            return ObstacleLongE;
        }
    }

    /// <summary>
    /// Same size mapping as GetN, for the west end.
    /// </summary>
    public Sprite GetW(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2W;
        }
        else if (size == 3)
        {
            return Obstacle3W;
        }
        else
        {
            return ObstacleLongW;
        }
    }

    /// <summary>
    /// Middle piece for horizontal runs; size 5 returns ObstacleLongHorizontalMid.
    /// </summary>
    public Sprite GetMidH(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2HorizontalMid;
        }
        else if (size == 3)
        {
            return Obstacle3HorizontalMid;
        }
        else
        {
            return ObstacleLongHorizontalMid;
        }
    }

    /// <summary>
    /// Middle piece for vertical runs, with the same size mapping as GetMidH.
    /// </summary>
    public Sprite GetMidV(int size)
    {
        if (size < 2)
        {
            Debug.LogError("can't request obstacle with size < 2");
            return null;
        }
        else if (size == 2)
        {
            return Obstacle2VerticalMid;
        }
        else if (size == 3)
        {
            return Obstacle3VerticalMid;
        }
        else
        {
            return ObstacleLongVerticalMid;
        }
    }

    /// <summary>
    /// Only one-tile obstacles use this, chosen purely by orientation.
    /// </summary>
    public Sprite GetSingle(bool vertical)
    {
        return vertical ? ObstacleSingleV : ObstacleSingleH;
    }
}
