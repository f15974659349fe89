using System;
using System.Collections.Generic;
using System.Drawing;

namespace ShootOut
{
    /// <summary>
    /// Until LoadMap succeeds, width and height are 0, so GetTile answers every coordinate with an
    /// off-map tile.
    /// </summary>
    public class Map
    {
        #region Fields

        /// <summary>
        /// An array of all tiles in the map. The index of a tile in this array depends on its coordinates. The tile in the upper left corner is 0-0, the tile to the right of it is 1-0, the one below it is 0-1 and so on.
        /// The tiles are stored as above so that the player can move in the four standard directions (N, E, W, S) using only addition and subtraction without having to worry about matrix capacity.
        /// </summary>
        Tile[,] tiles;

        /// <summary>
        /// The height of the map in tiles.
        /// </summary>
        private int height;

        /// <summary>
        /// The width of the map in tiles.
        /// </summary>
        private int width;

        /// <summary>
        /// The x-coordinate for the tile that the first player has to start on.
        /// </summary>
        private int Player1DefaultX;

        /// <summary>
        /// The y-coordinate for the tile that the first player has to start on.
        /// </summary>
        private int Player1DefaultY;

        /// <summary>
        /// The x-coordinate for the tile that the second player has to start on.
        /// </summary>
        private int Player2DefaultX = 1;

        /// <summary>
        /// The y-coordinate for the tile that the second player has to start on.
        /// </summary>
        private int Player2DefaultY = 1;

        /// <summary>
        /// The game that this map is in. Passed to all tiles when constructing them so that they can return information to this game if they are used.
        /// </summary>
        private GameManager game;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Map"/> class.
        /// </summary>
        /// <param name="game">The game this map is in.</param>
        public Map(GameManager game)
        {
            this.game = game;
        }

        #endregion

        #region Code

        /// <summary>
        /// Gets the tile at the specified coordinates.
        /// </summary>
        /// <param name="x">The x-coordinate of the tile.</param>
        /// <param name="y">The y-coordinate of the tile.</param>
        /// <returns>The tile at the given coordinates</returns>
        public Tile GetTile(int x, int y)
        {
            // Off-map coordinates get a fresh solid, blocking tile with no graphic. Callers then
            // need no bounds check, and line of sight treats the map edge as an obstacle. Changes
            // made to that tile are not kept.
            if (x >= width || x < 0 || y >= height || y < 0)
            {
                return new Tile(true, true, null, "", game);
            }
            return tiles[x, y];
        }

        /// <summary>
        /// Gets the height of this map in tiles.
        /// </summary>
        /// <returns>The height of this map.</returns>
        public int GetHeight()
        {
            return height;
        }

        /// <summary>
        /// Gets the width of this map in tiles.
        /// </summary>
        /// <returns>The width of this map tiles.</returns>
        public int GetWidth()
        {
            return width;
        }

        /// <summary>
        /// Gets the x-coordinate of the default spawning location of player 1, if that is not set.
        /// </summary>
        /// <returns>An x-coordinate of a tile.</returns>
        public int GetPlayer1DefaultX()
        {
            return Player1DefaultX;
        }

        /// <summary>
        /// Gets the y-coordinate of the default spawning location of player 1, if that is not set.
        /// </summary>
        /// <returns>An y-coordinate of a tile.</returns>
        public int GetPlayer1DefaultY()
        {
            return Player1DefaultY;
        }

        /// <summary>
        /// Gets the x-coordinate of the default spawning location of player 2, if that is not set.
        /// </summary>
        /// <returns>An x-coordinate of a tile.</returns>
        public int GetPlayer2DefaultX()
        {
            return Player2DefaultX;
        }

        /// <summary>
        /// Gets the y-coordinate of the default spawning location of player 2, if that is not set.
        /// </summary>
        /// <returns>An y-coordinate of a tile.</returns>
        public int GetPlayer2DefaultY()
        {
            return Player2DefaultY;
        }

        /// <summary>
        /// Loads a map from the specified path.
        /// </summary>
        /// <param name="fileName">The path to the file to open.</param>
        public void LoadMap(string fileName)
        {
            System.IO.StreamReader sr = null;
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                sr = new System.IO.StreamReader(fs);

                // The first line must be a version number. A non-number throws and is reported by
                // the outer catch.
                int fileversion = Convert.ToInt32(sr.ReadLine());
                if (fileversion > 1)
                {
                    sr.Close();
                    // Closing the reader also closes the file stream. This exception is caught by
                    // the general handler below, so its text ends up after the "Details:" prefix.
                    throw new Exception("This map file was made for use with a newer version of the game. Please update ShootOut to a newer version to use this map.");
                }

                List<TileProperties> tilePropertiesList = new List<TileProperties>();
                List<string> maparray = new List<string>();

                // Defaults when [settings] leaves a key out: a 12 by 12 grid with the players on
                // row 5 at opposite edges.
                int rows = 12;
                int columns = 12;
                
                int player1x = 0;
                int player1y = 5;
                int player2x = 11;
                int player2y = 5;

                string musicFileName = "BattleStart.mp3";
                int musicTime = 178390;
                string winMusicFileName = "ImminentVictory.mp3";
                int winTime = 158197;
                string loseMusicFileName = "Despair.mp3";
                int loseTime = 109792;
                string suspenseMusicFileName = "DecisiveStrike.mp3";
                int suspenseTime = 211278;

                // Sections may come in any order. However, [map] uses the row count in effect when
                // it is reached, so a [settings] block that changes rows must come before it.
                while (!sr.EndOfStream)
                {
                    string text = sr.ReadLine();
                    if (text == "[tile]")
                    {
                        // Keys missing from a [tile] block keep these values.
                        TileProperties tileProperties = new TileProperties();
                        tileProperties.tile = " ";
                        tileProperties.graphic = "gfx/tile.png";
                        tileProperties.solid = false;
                        tileProperties.block = false;
                        tileProperties.tileevent = "";

                        // Lines are read until [/tile]. If the file ends first, ReadLine returns
                        // null and the StartsWith call throws, which ends the load.
                        while (!text.Equals("[/tile]"))
                        {
                            text = sr.ReadLine();
                            if (text.StartsWith("tile="))
                            {
                                // Map rows are matched one character at a time, so a tile value
                                // longer than one character never matches.
                                tileProperties.tile = readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("graphic="))
                            {
                                tileProperties.graphic = "gfx/" + readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("solid="))
                            {
                                // Only "1" or "true", matched case-sensitively, turn the flag on;
                                // anything else turns it off.
                                if (readStringBetweenQuotationMarks(text).Equals("1") || readStringBetweenQuotationMarks(text).Equals("true"))
                                {
                                    tileProperties.solid = true;
                                }
                                else
                                {
                                    tileProperties.solid = false;
                                }
                            }
                            else if (text.StartsWith("block="))
                            {
                                if (readStringBetweenQuotationMarks(text).Equals("1") || readStringBetweenQuotationMarks(text).Equals("true"))
                                {
                                    tileProperties.block = true;
                                }
                                else
                                {
                                    tileProperties.block = false;
                                }
                            }
                            else if (text.StartsWith("event="))
                            {
                                tileProperties.tileevent = readStringBetweenQuotationMarks(text);
                            }
                        }
                        // When two definitions share a tile character, the later one wins, because
                        // the lookup below keeps the last match.
                        tilePropertiesList.Add(tileProperties);
                    }
                    else if (text == "[settings]")
                    {
                        while (!text.Equals("[/settings]"))
                        {
                            text = sr.ReadLine();
                            if (text.StartsWith("rows="))
                            {
                                rows = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("columns="))
                            {
                                columns = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("player1x="))
                            {
                                player1x = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("player2x="))
                            {
                                player2x = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("player1y="))
                            {
                                player1y = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("player2y="))
                            {
                                player2y = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("music="))
                            {
                                musicFileName = readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("winmusic="))
                            {
                                winMusicFileName = readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("losemusic="))
                            {
                                loseMusicFileName = readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("suspensemusic="))
                            {
                                suspenseMusicFileName = readStringBetweenQuotationMarks(text);
                            }
                            else if (text.StartsWith("musiclength="))
                            {
                                musicTime = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("winmusiclength="))
                            {
                                winTime = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("losemusiclength="))
                            {
                                loseTime = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                            else if (text.StartsWith("suspensemusiclength="))
                            {
                                suspenseTime = Convert.ToInt32(readStringBetweenQuotationMarks(text));
                            }
                        }
                    }
                    else if (text == "[map]")
                    {
                        // Exactly rows lines are read, whatever they hold. A missing [map] section
                        // leaves the list empty, and building then fails.
                        for (int i = 0; i < rows; i++)
                        {
                            maparray.Add(sr.ReadLine());
                        }
                    }
                }
                sr.Close();
                // Any failure while building is replaced by this generic message, which the outer
                // handler then wraps again.
                try
                {
                    // Indexed [x, y], so the first dimension is the column count.
                    Tile[,] newtiles = new Tile[columns, rows];
                    for (int y = 0; y < rows; y++)
                    {
                        for (int x = 0; x < columns; x++)
                        {
                            // A character with no [tile] definition keeps this zeroed struct,
                            // whose graphic is null rather than the default tile graphic.
                            TileProperties properties = new TileProperties();
                            foreach (TileProperties tileProperties in tilePropertiesList)
                            {
                                // Substring throws if a row is shorter than columns; extra
                                // characters at the end of a row are ignored.
                                if (tileProperties.tile.Equals(maparray[y].Substring(x, 1)))
                                {
                                    properties = tileProperties;
                                }
                            }
                            // Every tile loads its own Image, even when many tiles share one
                            // graphic file.
                            newtiles[x, y] = new Tile(properties.solid, properties.block, Image.FromFile(properties.graphic), properties.tileevent, game);
                        }
                    }

                    // The size, tiles, start positions and music change only after every tile has
                    // been built, so a failed build keeps the previous ones.
                    height = rows;
                    width = columns;
                    tiles = newtiles;
                    Player1DefaultX = player1x;
                    Player1DefaultY = player1y;
                    Player2DefaultX = player2x;
                    Player2DefaultY = player2y;
                    game.SetMusic(musicFileName, musicTime, winMusicFileName, winTime, loseMusicFileName, loseTime, suspenseMusicFileName, suspenseTime);
                }
                catch (Exception)
                {
                    throw new Exception("File loaded succesfully, but failed to build map. Make sure all settings are correct.");
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // C# requires this more specific handler to come before the general one.
                throw new Exception("File not found!");
            }
            catch (Exception ex)
            {
                // Every other failure arrives here and is wrapped with its message, including the
                // version and build errors above.
                throw new Exception("Problem while loading file. Make sure the file is formatted correctly. Details: " + ex.Message);
            }
            finally
            {
                // Also closes the file when reading it failed
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Reads a string between two quotation marks.
        /// </summary>
        /// <param name="thestring">The string to be manipulated.</param>
        /// <returns>The string with the first quotation mark removed from the start, and the string from the second quotation mark on removed from the end.</returns>
        private string readStringBetweenQuotationMarks(string thestring)
        {
            // Takes the text after the first quotation mark and drops the last character, so the
            // closing quote must end the line. For rows="20" (length 9, quote at 5) this is
            // Substring(6, 2), giving 20. Without any quote, the whole line minus its last
            // character is returned.
            return thestring.Substring(thestring.IndexOf("\"") + 1, thestring.Length - thestring.IndexOf("\"") - 2);
        }

        /// <summary>
        /// Moves the weapon spawn tiles to a different location.
        /// </summary>
        /// <param name="newlocation">The number of the tile that the spawn should be moved to. 0 moves the spawn off the map.</param>
        public void MoveSpawn(int newlocation)
        {
            // Only graphics change; the spawn1 and spawn2 events stay on their tiles. Any value
            // other than 1 or 2 resets both to the plain tile. This must run after LoadMap, since
            // tiles is null before then.
            foreach (Tile tile in tiles)
            {
                if (tile.GetTileEvent() == "spawn1")
                {
                    if (newlocation == 1)
                    {
                        tile.SetGFX("gfx/spawn.png");
                    }
                    else
                    {
                        tile.SetGFX("gfx/tile.png");
                    }
                }
                else if (tile.GetTileEvent() == "spawn2")
                {
                    if (newlocation == 2)
                    {
                        tile.SetGFX("gfx/spawn2.png");
                    }
                    else
                    {
                        tile.SetGFX("gfx/tile.png");
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// The default value has null strings and false flags.
        /// </summary>
        private struct TileProperties
        {
            public string tile;
            public string graphic;
            public bool solid;
            public bool block;
            public string tileevent;
        }
    }
}
