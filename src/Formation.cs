using Microsoft.Xna.Framework;

namespace Lacrosse
{
    /// <summary>
    /// One team shape. Slot i of mPlayerPos, mPlayerLineUpPos and mPlayerRoles belongs to the same
    /// player, so slot 0 is the keeper in all three arrays.
    /// </summary>
    public class Formation
    {
        public enum ePlayerRoles
        {
            GoalKeeper,
            Defender,
            Transition,
            Forward
        };

        /// <summary>
        /// Role names as the roster screens show them, indexed by ePlayerRoles.
        /// </summary>
        public static string[] RoleNames = new string[] { "Goalie", "Defense", "Transition", "Offense" };

        public string mName;
        public Vector4[] mPlayerPos;            // Area each player covers, as pitch fractions
        public Vector3[] mPlayerLineUpPos;      // Where each player lines up for a face-off
        public ePlayerRoles[] mPlayerRoles;

        public Formation(string Name, Vector4[] PlayerPos, Vector3[] PlayerLineUpPos, ePlayerRoles[] PlayerRoles)
        {
            mName = Name;
            mPlayerPos = PlayerPos;
            mPlayerLineUpPos = PlayerLineUpPos;
            mPlayerRoles = PlayerRoles;
        }
    }
}
