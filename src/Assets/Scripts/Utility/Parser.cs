/*
 * Turns a level text into GridData: a set of positioned BlockData, the grid size and a table of
 * string metadata. ParseLevel first strips comments with RemoveComments, then splits the text at
 * the first '{'. What comes before the brace is the character grid and the rest is JSON. The
 * JSON's prefabs object defines legend characters with extra attributes, and its other top-level
 * keys become metadata. Each grid character then becomes blocks through the legend, a few built-in
 * expansions, or the character itself as the block name, and each placed name is checked against
 * ValidBlockNames.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SimpleJSON;

public class Parser
{
    public const string PrefabKey = "prefabs";

    //STRING CONSTANTS
    public const string BlockName = "name";
    public const string BlockSetID = "setid";
    public const string BlockDirection = "dir";
    public const string BlockExtraData = "extra";
    public const string BlockTutorialPrefab = "tutorial";

    /// <summary>
    /// These four patterns are joined into one alternation in RemoveComments; matching string
    /// literals as well lets comment markers inside quotes be kept rather than stripped.
    /// </summary>
    static string blockComments = @"/\*(.*?)\*/";
    static string lineComments = @"//(.*?)\r?\n";
    static string strings = @"""((\\[^\n]|[^""\n])*)""";
    static string verbatimStrings = @"@(""[^""]*"")+";

    
    

	/// <summary>
	/// Read without a null check in ParseLevel, so it must be assigned before any level is parsed.
	/// </summary>
	public static HashSet<char> ValidBlockNames;
    private static Dictionary<string, int> supportedKeys;
    /// <summary>
    /// Top-level JSON keys accepted without a warning; prefabs is handled on its own and never
    /// stored as metadata.
    /// </summary>
    public static string[] ValidJSONKeys = new[] { PrefabKey, "title", "text" };

    public struct GridData
    {
        public int width;
        public int height;
        public HashSet<BlockData> dataSet;
        public Dictionary<string, string> metadata;

        /// <summary>
        /// Returns an empty string when the key is absent.
        /// </summary>
        public string GetProperty(string key)
        {
            string str;
            if (metadata.TryGetValue(key, out str))
                return str;

            return string.Empty;
        }
    }

    public static GridData ParseLevel(string levelContent)
    {
        GridData levelData = new GridData();
		levelData.metadata = new Dictionary<string, string> ();
        var legendDefinition = new Dictionary<char, BlockData>();

        // Comments go first so braces or text inside them cannot affect the split below.
        levelContent = RemoveComments(levelContent);

        string[] legendAndGrid = new string[]{string.Empty, string.Empty};
        // Only the first '{' splits the text, so the grid must come before the JSON; with no brace
        // everything is grid and there is no legend or metadata.
        int legendStart = levelContent.IndexOf("{");
        if (legendStart == -1)
        {
            legendAndGrid[0] = levelContent;
        }
        else
        {
            legendAndGrid[0] = levelContent.Substring(0, legendStart);
            legendAndGrid[1] = levelContent.Substring(legendStart);
        }

        if (legendAndGrid[1].Length > 0)
        {
            string legendString = legendAndGrid[1];
            JSONNode dto = JSON.Parse(legendString);
            foreach (var kvp in dto.AsObject)
            {
                if (kvp.Key.Equals(PrefabKey))
                {
                    foreach (var prefabDef in kvp.Value.AsObject)
                    {
                        var prefabProps = prefabDef.Value;
                        // Only the first character of each prefab key is the grid symbol, so keys
                        // "ab" and "a" collide; a repeat is logged and the earlier definition
                        // kept.
                        char legend = prefabDef.Key.ToCharArray()[0];
                        if (legendDefinition.ContainsKey(legend))
                        {
                            Debug.LogError(String.Format("Block definition invalid. Prefab [{0}] already defined.", legend));
                            continue;
                        }

						// Defaults used when a property is absent; the zero char marks a missing
						// name, which drops the whole definition below.
						char prefabBlockName = '\x0';
                        char prefabSetId = '-';
                        char prefabDirection = '-';
                        string prefabExtraData = "-";
						string prefabTutorialPiece = "-";
                        string value = string.Empty;
                        //for each block type
                        foreach (var prefabKvp in prefabProps.AsObject)
                        {
                            // Property names are matched case-insensitively.
                            var key = prefabKvp.Key.ToLower();
                            switch (key)
                            {
                                case BlockName:
                                    value = prefabKvp.Value.Value;
                                    // A value of the wrong length is logged but still used where
                                    // possible: "ab" gives 'a', and an empty value keeps the
                                    // default.
                                    if (value.Length != 1)
                                        Debug.LogError(String.Format("Key \"{0}\" must be a single char in [{1}]", key, legend));
                                    if (value.Length > 0)
                                        prefabBlockName = value.ToCharArray()[0];
                                    break;
                                case BlockSetID:
                                    value = prefabKvp.Value.Value;
                                    if (value.Length != 1)
                                        Debug.LogError(String.Format("Key \"{0}\" must be a single char in [{1}]", key, legend));
                                    if (value.Length > 0)
                                        prefabSetId = value.ToCharArray()[0];
                                    break;
                                case BlockDirection:
                                    value = prefabKvp.Value.Value;
                                    if (value.Length != 1)
                                        Debug.LogError(String.Format("Key \"{0}\" must be a single char in [{1}]", key, legend));
                                    if (value.Length > 0)
                                        prefabDirection = value.ToCharArray()[0];
                                    break;
                                case BlockExtraData:
                                    prefabExtraData = prefabKvp.Value.Value;
                                    break;
								case BlockTutorialPrefab:
									prefabTutorialPiece = prefabKvp.Value.Value.Trim ();
									break;
                                default:
                                    Debug.LogWarning(String.Format("Unknown key \"{0}\" in [{1}].", key, legend));
                                    break;
                            }
                        }

                        if (prefabBlockName == '\x0')
                        {
                            Debug.LogError(String.Format("Block definition [{0}] invalid. No block name given.", legend));
                            continue;
                        }

                        Direction prefabDir = Direction.FromChar(prefabDirection);

                        BlockData prefabData = new BlockData(prefabBlockName, new IntVector2(0, 0), prefabSetId, prefabDir, prefabExtraData, prefabTutorialPiece);

                        legendDefinition.Add(legend, prefabData);
                    }
                    continue;
                }
                // Any other top-level key is stored as metadata even when unknown; the warning
                // only flags it.
                levelData.metadata.Add(kvp.Key, kvp.Value.Value);
                if (!ValidJSONKeys.Contains(kvp.Key))
                    Debug.LogWarning("Unknown metadata key \"" + kvp.Key + "\"");
            }
        }

        // Each line is trimmed, which also removes a trailing carriage return, and blank lines are
        // dropped, so indentation and empty lines around the grid are ignored.
        string[] levelLines = Regex.Split(legendAndGrid[0], "\n");
        string[] gridRows = levelLines.Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        // The first remaining row sets the width for all rows; at least one non-empty row is
        // required because gridRows[0] is read unconditionally.
        levelData.width = gridRows[0].Length;
        levelData.height = gridRows.Length;

        levelData.dataSet = new HashSet<BlockData>();

        for (int row = 0; row < gridRows.Length; row++)
        {
            string rowValue = gridRows[row];
            if (rowValue.Length != levelData.width)
            {
                Debug.LogError(String.Format("Level grid definition line {0} \"{1}\" is not length {2}", row, rowValue, levelData.width));
                // A row of the wrong length is padded with '-' or cut to width: with width 5, "ab"
                // becomes "ab---" and "abcdefg" becomes "abcde".
                rowValue = rowValue.PadRight(levelData.width, '-').Substring(0, levelData.width);
            }

            for (int column = 0; column <= levelData.width - 1; column++)
            {
                char block = rowValue[column];
                int x = column;
                // Text rows run top to bottom while y grows upward: with height 4, row 0 is y 3
                // and the last row is y 0.
                int y = levelData.height - row - 1;
                var position = new IntVector2(x, y);

                switch (block)
                {
                    // '-' is an empty tile and adds nothing.
                    case ('-'):
                        continue;
                    // 'i' places two blocks, 'I' and 'R', on the same tile.
                    case ('i'):
                        {
                            BlockData broom = new BlockData('I', position, '-', Direction.None, "-", "-");
                            BlockData rug = new BlockData('R', position, '-', Direction.None, "-", "-");
                            levelData.dataSet.Add(broom);
                            levelData.dataSet.Add(rug);
                        }
                        break;
                    // 'D' and 'd' each place a wall and a '/' decoration on one tile, told apart
                    // by extra data taken from the Globals door or window char.
                    case ('D'):
                        {
                            BlockData wall = new BlockData('W', position, '-', Direction.None, "-", "-");
                            BlockData decoration = new BlockData('/', position, '-', Direction.None, Globals.DecorationDoorSpecialChar, "-");
                            levelData.dataSet.Add(wall);
                            levelData.dataSet.Add(decoration);
                        }
                        break;
                    case ('d'):
                        {
                            BlockData wall = new BlockData('W', position, '-', Direction.None, "-", "-");
                            BlockData decoration = new BlockData('/', position, '-', Direction.None, Globals.DecorationWindowSpecialChar, "-");
                            levelData.dataSet.Add(wall);
                            levelData.dataSet.Add(decoration);
                        }
                        break;
                    //Block is defined in legend and therefore has attributes
                    default:
                        {
                            BlockData legendBlockData;
                            // A legend definition takes precedence over the bare character; the
                            // stored entry gets this tile's position before it is added.
                            if (legendDefinition.ContainsKey(block))
                            {
                                legendBlockData = legendDefinition[block];
                                legendBlockData.Position = position;
                                levelData.dataSet.Add(legendBlockData);

                                if (!Parser.ValidBlockNames.Contains(legendBlockData.Name))
                                    Debug.LogError (String.Format("Unknown block name [{0}]", legendBlockData.Name));
                            }
                            else //Single character definition, no attributes
                            {
                                // An undefined character becomes a block named by that character,
                                // with default attributes.
                                legendBlockData = new BlockData(block, position, '-', Direction.None, "-", "-");
                                levelData.dataSet.Add(legendBlockData);

                                if (!Parser.ValidBlockNames.Contains(legendBlockData.Name))
                                    Debug.LogError (String.Format("Unknown block name [{0}]", legendBlockData.Name));
                            }
                        }
                        break;
                }
            }
        }

        return levelData;
    }

    /// <summary>
    /// Each match of the combined pattern is handled in turn: a line comment becomes a newline so
    /// grid rows stay on separate lines, a block comment is removed, and a string literal is
    /// returned unchanged. Singleline lets a block comment span several lines.
    /// </summary>
    private static string RemoveComments(string input)
    {
        return Regex.Replace(input,
                      blockComments + "|" + lineComments + "|" + strings + "|" + verbatimStrings,
                      me =>
                      {
                          if (me.Value.StartsWith("/*") || me.Value.StartsWith("//"))
                              return me.Value.StartsWith("//") ? Environment.NewLine : string.Empty;
                          // Keep the literal strings
                          return me.Value;
                      },
                      RegexOptions.Singleline);
    }
}
