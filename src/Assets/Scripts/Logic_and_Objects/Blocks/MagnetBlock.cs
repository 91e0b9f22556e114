/*
 * Drives a magnet block that looks along one or more directions for the nearest block that stops
 * magnets, then pushes that block away or pulls it in. Each tick, GeneralContract asks every
 * target for a magnet contract and wraps the results in a magnet update action. DoAction later
 * repeats the search, records the targets in magnetizedBlocks and sets each target's
 * MagnetizedDirection. One coroutine per facing direction reads magnetizedBlocks every frame to
 * place a scrolling field mesh and a glow on the target. facingDirections is filled by
 * Deserialize, which has to run before Start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MagnetBlock : Block {
    /// <summary>
    /// Field texture scroll rate, in texture repeats per second, at a speed multiplier of 1.
    /// </summary>
    private const float fieldSpeedTilesPerSec = 0.8f;

    public bool IsPushing = false;
    public GameObject MagnetFieldPrefab;
    public GameObject MagnetGlowPrefab;
    /// <summary>
    /// Scales the scroll rate; Start resets it to 1 and SetSlowdownAmount sets it to 1 minus the
    /// effect amount.
    /// </summary>
    float MagnetFieldSpeedMultiplier;

    HashSet<Direction> facingDirections;
    /// <summary>
    /// Field and glow objects made by each direction's coroutine, kept here so DestroyChildObjects
    /// and SetSlowdownAmount can reach them.
    /// </summary>
    Dictionary<Direction, GameObject> directionalFields = new Dictionary<Direction, GameObject>();
    Dictionary<Direction, GameObject> directionalGlows = new Dictionary<Direction, GameObject>();
    /// <summary>
    /// Blocks held now, keyed by facing direction; rebuilt on each magnet update and read every
    /// frame by the field coroutines.
    /// </summary>
    protected Dictionary<Direction, Block> magnetizedBlocks = new Dictionary<Direction, Block>();

    bool isFirstTick;
    /// <summary>
    /// Whether the latest magnet update had any child actions, and the value from the call before;
    /// a change between them picks the pickup and loop sounds.
    /// </summary>
    bool childrenThisTick;
    bool childrenLastTick;

    protected override void Start() {
        base.Start();
        IsSerializable = true;
        isFirstTick = true;
        MagnetFieldSpeedMultiplier = 1f;

        foreach (Direction dir in facingDirections) {
            StartCoroutine(MagnetFieldCoroutine(dir));
        }

        if (facingDirections.Count == 1) {
            Direction dir = facingDirections.First();
            // Atan2 gives the facing angle in degrees, so a unit vector of (1, 0) gives 0 and a z
            // rotation of 90, and (0, 1) gives 90 and a z rotation of 180.
            float angle = Mathf.Atan2(dir.UnitVector.y, dir.UnitVector.x) * 180f / Mathf.PI;
            transform.rotation = Quaternion.Euler(0f, 0f, 90f + angle);
        }
    }

    public override void Kill() {
        DestroyChildObjects();
        base.Kill();
    }

    void DestroyChildObjects() {
        // Coroutines stop first so that none keeps moving a field or glow after it is destroyed.
        StopAllCoroutines();
        foreach (var kvp in directionalFields) {
            Object.DestroyImmediate(kvp.Value);
        }
        foreach (var kvp in directionalGlows) {
            Object.DestroyImmediate(kvp.Value);
        }
    }

    public override Action GeneralContract() {
        var childrenActions = new List<Action>();
        foreach (Direction dir in facingDirections) {
            Block target = FindMagnetizableBlock(dir);
            if (target == null) {
                continue;
            }
            // A push moves the target along the facing direction and a pull moves it back toward
            // the magnet; a push also carries the higher priority, 2 against 1.
            Direction pushDir = IsPushing ? dir : dir.OppositeDirection;
            int priority = IsPushing ? 2 : 1;
            Action newAction = target.MagnetContract(pushDir, priority);
            if (newAction != null) {
                childrenActions.Add(newAction);
            }
        }
        
        // The update action is returned even with no children, so DoAction still runs and clears
        // stale magnetization.
        return Action.CreateMagnetUpdateAction(this, 0, childrenActions);
    }

    protected Block FindMagnetizableBlock(Direction direction) {
        // Walks outward one tile at a time until the grid edge; the first block with StopsMagnets
        // is returned even if it does not get magnetized, and null comes back when none is found.
        for (IntVector2 currentPos = this.CurrentPointTile + direction.UnitIntVector; Grid.IsValidPosition(currentPos); currentPos += direction.UnitIntVector) {
            var blocks = Grid.GetBlockListCopyAt(currentPos);
            foreach (Block b in blocks) {
                if (b.StopsMagnets) {
                    return b;
                }
            }
        }
        return null;
    }

    public override void DoAction(Action action) {
        Block magnetizedBlock = null;
        switch (action.Type) {
            case Action.ActionType.MAGNET_UPDATE:
                //reset all the magnetized blocks
                foreach (var kvp in magnetizedBlocks) {
                    kvp.Value.MagnetizedDirection = Direction.None;
                }
                magnetizedBlocks.Clear();

                //Find the magnetized blocks
                foreach (Direction dir in facingDirections) {
                    Block target = FindMagnetizableBlock(dir);
                    if (target != null) {
                        magnetizedBlocks[dir] = target;
                        target.MagnetizedDirection = IsPushing ? dir : dir.OppositeDirection;
                        // With several facing directions only the last target found is kept here,
                        // and only it decides the sounds below.
                        magnetizedBlock = target;
                    }
                }
                childrenThisTick = (action.Children.Count > 0);
                break;
            default:
                base.DoAction(action);
                break;
        }

        if (magnetizedBlock != null && magnetizedBlock.GetsMagnetized) {
            // isFirstTick is cleared at the end of every call, so the soft loop starts only if the
            // very first action already holds a block that gets magnetized.
            if (isFirstTick) {
                AudioPlayer.StartLoopingSound(AudioPlayer.MagnetLoopSoft);
            }

            // Children appearing means a block was grabbed: play the pickup and switch to the loud
            // loop; children vanishing switches back to the soft loop.
            if (childrenThisTick && ! childrenLastTick) {
                AudioPlayer.PlaySound(AudioPlayer.MagnetPickup);
                AudioPlayer.StartOrContinueLoopingSound(AudioPlayer.MagnetLoop);
            }
            if (! childrenThisTick && childrenLastTick) {
                AudioPlayer.StopLoopingSound(AudioPlayer.MagnetLoop);
                AudioPlayer.StartOrContinueLoopingSound(AudioPlayer.MagnetLoopSoft);
            }
        }

        isFirstTick = false;
        childrenLastTick = childrenThisTick;
    }

    IEnumerator MagnetFieldCoroutine(Direction direction) {
        //setup
        Block magnetizedBlock = null;
        bool grabbedThisFrame = false;
        bool grabbedLastFrame;

        //Create field
        GameObject magnetField = (GameObject)Object.Instantiate(MagnetFieldPrefab);
        MagneticField magnetFieldScript = magnetField.GetComponent<MagneticField>();
        Vector3 position = this.transform.position;
        Vector3 scale = this.transform.localScale;
        magnetField.transform.localScale = scale;
        // Field and glow start hidden until a target in this direction is found.
        magnetField.SetActive(false);
        directionalFields[direction] = magnetField;

        //Create glow effects
        GameObject magnetGlow = (GameObject)Object.Instantiate(MagnetGlowPrefab);
        MagneticGlow magnetGlowScript = magnetGlow.GetComponent<MagneticGlow>();
        magnetGlow.transform.localScale = this.transform.localScale;
        magnetGlow.SetActive(false);
        directionalGlows[direction] = magnetGlow;

        //Init scale/ offset.
        var textureScale = new Vector2(1f, 1f);
        MeshRenderer meshRenderer = magnetField.GetComponent<MeshRenderer>();
        meshRenderer.sortingLayerName = "GUI";
        // The offset is kept in this coroutine and written to the material only while a target
        // exists.
        Vector2 uvOffset = meshRenderer.material.mainTextureOffset;

        while (true) {
            grabbedLastFrame = grabbedThisFrame;

            magnetFieldScript.IsPush = IsPushing;
            magnetGlowScript.IsPush = IsPushing;
            //update UV
            Vector2 uvDelta = Vector2.up * Time.deltaTime * fieldSpeedTilesPerSec * MagnetFieldSpeedMultiplier * -1f;
            uvOffset += uvDelta;

            if (uvOffset.y > 1f) {
                uvOffset.y -= 1;
            } else if (uvOffset.y < 0f) {
                uvOffset.y += 1;
            }

            //determine if there is a magnetized block
            if (magnetizedBlocks.ContainsKey(direction)) {
                magnetizedBlock = magnetizedBlocks[direction];
                magnetGlow.transform.position = magnetizedBlock.transform.position;
                magnetGlow.SetActive(magnetizedBlock.GetsMagnetized);
                grabbedThisFrame = magnetizedBlock.GetsMagnetized;

                //see if it's adjacent, if not we do want to show it.
                IntVector2 diff = magnetizedBlock.CurrentPointTile - this.CurrentPointTile;
                // A Manhattan distance above 1 means at least one empty tile lies between magnet
                // and target; an adjacent target gets no field, only the glow.
                if (Mathf.Abs(diff.x) + Mathf.Abs(diff.y) > 1) {
                    magnetField.SetActive(true);
                } else {
                    magnetField.SetActive(false);
                }

                //determine field scale/position
                if (direction.UnitIntVector.x == 0) {
                    // The field spans the gap between the two blocks: magnet at y 0, target at y 3
                    // and a local scale of 1 give a length of 2 centred at y 1.5.
                    scale.y = Mathf.Abs(magnetizedBlock.transform.position.y - transform.position.y) - transform.localScale.y;
                    position.y = (magnetizedBlock.transform.position.y + transform.position.y) / 2f;
                } else {
                    scale.y = Mathf.Abs(magnetizedBlock.transform.position.x - transform.position.x) - transform.localScale.x;
                    position.x = (magnetizedBlock.transform.position.x + transform.position.x) / 2f;
                }
                // Repeats the texture once per field width along the length, so a field 2 long and
                // 1 wide shows it twice.
                textureScale.y = scale.y / scale.x;
                meshRenderer.material.mainTextureScale = textureScale;

                //determine field rotation
                float rotation = direction.Angle;
                // Pull flips north and south and push flips east and west by 180 degrees, which
                // sets the way the texture points and scrolls.
                if (IsPushing == false) {
                    if (direction == Direction.North || direction == Direction.South) {
                        rotation += 180f;
                    }
                } else {
                    if (direction == Direction.East || direction == Direction.West) {
                        rotation += 180f;
                    }
                }

                magnetField.transform.localRotation = Quaternion.Euler(0, 0, 90 - rotation);
                magnetField.transform.localScale = scale;
                magnetField.transform.position = position;
                meshRenderer.material.mainTextureOffset = uvOffset;
            } else {
                grabbedThisFrame = false;
                magnetField.SetActive(false);
                magnetGlow.SetActive(false);
            }

            // When the grab ends in this direction both looping magnet sounds stop.
            if (grabbedThisFrame == false && grabbedLastFrame) {
                AudioPlayer.StopLoopingSound(AudioPlayer.MagnetLoop);
                AudioPlayer.StopLoopingSound(AudioPlayer.MagnetLoopSoft);
            }
            yield return null;
        }
    }

    public void SetSlowdownAmount(float effectAmount, bool setGrayscale) {
        // An effect amount of 0.25 gives 0.75 of the normal scroll speed; an amount of 1 stops the
        // scrolling.
        MagnetFieldSpeedMultiplier = 1f - effectAmount;
        if (setGrayscale == true) {
            foreach (GameObject go in directionalFields.Values) {
                // The null check skips field or glow objects that Unity has already destroyed.
                if (go != null) {
                    // Passes the same effect amount to the material's _EffectAmount shader value.
                    go.renderer.material.SetFloat("_EffectAmount", effectAmount);
                }
            }
            foreach (GameObject go in directionalGlows.Values) {
                if (go != null) {
                    go.renderer.material.SetFloat("_EffectAmount", effectAmount);
                }
            }
        }
    }

    public override void Deserialize(BlockData data) {
        base.Deserialize(data);
        // A block with no direction faces all four cardinal directions and an error is logged.
        if (data.FacingDirection == Direction.None) {
            facingDirections = new HashSet<Direction>(Direction.CardinalDirections);
            Debug.LogError("A magnet block in this level doesn't have a direction.");
        } else {
            facingDirections = new HashSet<Direction>() { data.FacingDirection };
        }
    }

    public override BlockData Serialize() {
        BlockData data = base.Serialize();
        // Only a single facing direction is written; a block facing several keeps whatever
        // FacingDirection the base data holds.
        if (facingDirections.Count == 1) {
            data.FacingDirection = facingDirections.First();
        }
        return data;
    }
}
