using System;

namespace ShootOut
{
    /// <summary>
    /// A single-use weapon: every successful Fire at a ranged target removes it from the shooter,
    /// while self-range weapons return before that step.
    /// </summary>
    public class Weapon
    {
        #region Fields

        /// <summary>
        /// The type of range that this weapon has.
        /// </summary>
        private RangeType rangeType;

        /// <summary>
        /// A variable representing the range that this weapon has. 0 is only equal to its own tile, 1 to the tiles adjacent to it and so on.
        /// </summary>
        private int range;

        /// <summary>
        /// The power of the weapon, so how much health is taken from the opponent if it is hit.
        /// </summary>
        private int power;

        /// <summary>
        /// The effect that this weapon has when fired, like extra movement.
        /// </summary>
        private string effect;

        /// <summary>
        /// The name of the weapon.
        /// </summary>
        private string name;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Weapon"/> class.
        /// </summary>
        /// <param name="rangeType">Type of the range.</param>
        /// <param name="range">The range.</param>
        /// <param name="power">The power.</param>
        /// <param name="effect">The name of the effect.</param>
        /// <param name="name">The name of the weapon.</param>
        public Weapon(RangeType rangeType, int range, int power, string effect, string name)
        {
            initFields(rangeType, range, power, effect, name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Weapon"/> class that has the properties required for the given weapon name.
        /// </summary>
        /// <param name="name">The name of the weapon to use.</param>
        public Weapon(string name)
        {
            // Short and full names map to the same weapon, and the stored name is always the full
            // one. An unrecognized name matches no case and leaves every field at its default:
            // free range, range 0, power 0, null effect and null name.
            switch (name)
            {
                case "Test":
                case "Test Weapon":
                    initFields(RangeType.free, 2, 30, "", "Test Weapon");
                    break;
                case "Battle":
                case "Battle Axe":
                    initFields(RangeType.full, 1, 60, "", "Battle Axe");
                    break;
                case "Sniper":
                case "Sniper Rifle":
                    initFields(RangeType.line, 12, 20, "", "Sniper Rifle");
                    break;
                case "Homing":
                case "Homing Missile":
                    initFields(RangeType.free, 12, 10, "", "Homing Missile");
                    break;
                case "Longbow":
                    initFields(RangeType.free, 3, 30, "", "Longbow");
                    break;
                case "Knife":
                    initFields(RangeType.full, 1, 30, "extra move", "Knife");
                    break;
                case "Medicine":
                    initFields(RangeType.self, 0, 40, "heal", "Medicine");
                    break;
                case "Weapon":
                case "Weapon Ticket":
                    initFields(RangeType.self, 0, 0, "move spawn", "Weapon Ticket");
                    break;
            }
        }

        /// <summary>
        /// Initialization of most fields of the <see cref="Weapon"/> class. Used by constructors.
        /// </summary>
        /// <param name="rangeType">Type of the range.</param>
        /// <param name="range">The range.</param>
        /// <param name="power">The power.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="name">The name.</param>
        private void initFields(RangeType rangeType, int range, int power, string effect, string name)
        {
            this.rangeType = rangeType;
            this.range = range;
            this.power = power;
            this.effect = effect;
            this.name = name;
        }

        #endregion

        #region Code

        /// <summary>
        /// Gets the type of the range of this weapon.
        /// </summary>
        /// <returns>The type of the range of this weapon.</returns>
        public RangeType GetRangeType()
        {
            return rangeType;
        }

        /// <summary>
        /// Gets the range of this weapon.
        /// </summary>
        /// <returns>The range of this weapon.</returns>
        public int GetRange()
        {
            return range;
        }

        /// <summary>
        /// Gets the damage or heal the power of this weapon.
        /// </summary>
        /// <returns>The damage or heal the power of this weapon.</returns>
        public int GetPower()
        {
            return power;
        }

        /// <summary>
        /// Gets the effect of this weapon.
        /// </summary>
        /// <returns>The effect of this weapon.</returns>
        public string GetEffect()
        {
            return effect;
        }

        /// <summary>
        /// Gets the name of the weapon.
        /// </summary>
        /// <returns>The name of the weapon.</returns>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Tries to use this weapon.
        /// </summary>
        /// <param name="activeplayer">The player using the weapon.</param>
        /// <param name="passiveplayer">The player being targeted.</param>
        /// <param name="game">The game this is all happening in, so that text can be reported back to the net client.</param>
        /// <param name="x">The x-coordinate of the target tile.</param>
        /// <param name="y">The y-coordinate of the target tile.</param>
        /// <returns>Returns if the weapon was succesfully fired at the given tile.</returns>
        public bool Fire(Player activeplayer, Player passiveplayer, GameManager game, int x, int y)
        {
            bool InRange = false;
            switch (rangeType)
            {
                case RangeType.free:
                    // Free range is the walking distance along the grid. From (2,3) the tile (4,4)
                    // is 2 + 1 = 3 away, so a range of 3 reaches it.
                    if (Math.Abs(activeplayer.GetX() - x) + Math.Abs(activeplayer.GetY() - y) <= range)
                    {
                        InRange = true;
                    }
                    break;
                case RangeType.full:
                    // Full range is a square around the shooter. Range 1 covers the 3 by 3 block
                    // that includes the shooter's own tile.
                    if (Math.Abs(x - activeplayer.GetX()) <= range && Math.Abs(y - activeplayer.GetY()) <= range)
                    {
                        InRange = true;
                    }
                    break;
                case RangeType.line:
                    // Line range allows only the same column, the same row or an exact diagonal,
                    // each no farther than range tiles.
                    if ((x - activeplayer.GetX() == 0 && Math.Abs(y - activeplayer.GetY()) <= range) || (y - activeplayer.GetY() == 0 && Math.Abs(x - activeplayer.GetX()) <= range) || (Math.Abs(x - activeplayer.GetX()) == Math.Abs(y - activeplayer.GetY()) && Math.Abs(x - activeplayer.GetX()) <= range && Math.Abs(y - activeplayer.GetY()) <= range))
                    {
                        InRange = true;
                    }
                    break;
                case RangeType.self:
                    // Self weapons accept any target and return here, so this method neither
                    // removes them nor changes anyone's HP.
                    return true;
            }
            if (InRange)
            {
                bool obstacle = false;
                // Only line weapons are stopped by blocking tiles; free and full weapons pass over
                // them.
                if (rangeType == RangeType.line)
                {
                    int moveX = 0;
                    if (activeplayer.GetX() - x != 0)
                    {
                        // Dividing by the absolute value gives the step direction: -1, 0 or 1.
                        moveX = (x - activeplayer.GetX()) / Math.Abs(x - activeplayer.GetX());
                    }
                    int moveY = 0;
                    if (activeplayer.GetY() - y != 0)
                    {
                        moveY = (y - activeplayer.GetY()) / Math.Abs(y - activeplayer.GetY());
                    }
                    int steps = 0;
                    // On a row, column or diagonal the larger distance equals the number of steps
                    // to the target. For (0,0) to (3,3) it is 3.
                    if (Math.Abs(x - activeplayer.GetX()) > Math.Abs(y - activeplayer.GetY()))
                    {
                        steps = Math.Abs(x - activeplayer.GetX());
                    }
                    else
                    {
                        steps = Math.Abs(y - activeplayer.GetY());
                    }
                    // Only tiles strictly between shooter and target are checked. From (0,0) to
                    // (3,3) that is (1,1) and (2,2). A blocking target tile does not stop the
                    // shot.
                    for (int i = 1; i < steps; i++)
                    {
                        // Off-map coordinates come back as blocking tiles, so a path leaving the
                        // grid counts as obstructed.
                        if (game.GetMap().GetTile(activeplayer.GetX() + (i * moveX), activeplayer.GetY() + (i * moveY)).GetBlocking())
                        {
                            obstacle = true;
                        }
                    }
                }
                if (obstacle)
                {
                    // A blocked shot still uses up the weapon and counts as fired.
                    game.Connection_NetMessage(activeplayer.GetName() + " attempts to use a " + name + ", but hit an obstacle!");
                    activeplayer.RemoveWeapon(this);
                    return true;
                }
                else
                {
                    // The shooter is checked first, so if both players stand on the target tile
                    // only the shooter is hit.
                    if (activeplayer.GetX() == x && activeplayer.GetY() == y)
                    {
                        activeplayer.LoseHP(power);
                        game.Connection_NetMessage(activeplayer.GetName() + " was hit by a " + name + "! " + power + " damage!");
                    }
                    else if (passiveplayer.GetX() == x && passiveplayer.GetY() == y)
                    {
                        passiveplayer.LoseHP(power);
                        game.Connection_NetMessage(passiveplayer.GetName() + " was hit by a " + name + "! " + power + " damage!");
                    }
                    else
                    {
                        game.Connection_NetMessage("A " + name + " was used, but nobody was hit!");
                    }
                    activeplayer.RemoveWeapon(this);
                    return true;
                }
            }
            else
            {
                // When the target is out of range the weapon is kept and no message is sent.
                return false;
            }
        }

        #endregion

        public enum RangeType { free, full, line, self }
    }
}
