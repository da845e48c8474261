/*
 * Builds the list of six-a-side formations from fixed per-player tables and looks formations up by
 * name. Init adds a single "2-1-2" formation. GetSixASideFormation falls back to the first listed
 * formation when the name is not found.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Lacrosse
{
    public class TacticsManager
    {
        public List<Formation> mSixASideFormations = new List<Formation>();
       
        // 6-sided formations (including keeper)
        // http://en.wikipedia.org/wiki/Ice_hockey_positions#Common_formations
        private Vector4[] TwoOneTwoPos = new Vector4[]
	{
		new Vector4(0.45f, 0.005f, 0.55f, 0.03f),
		new Vector4(0.3f, 0.15f, 0.45f, 0.7f),
		new Vector4(0.55f, 0.15f, 0.7f, 0.7f),
		new Vector4(0.4f, 0.2f, 0.6f, 0.75f),
		new Vector4(0.15f, 0.3f, 0.25f, 0.85f),
		new Vector4(0.75f, 0.3f, 0.85f, 0.85f)
	};
        /// <summary>
        /// Index-aligned with TwoOneTwoPos and TwoOneTwoLineUpPos. Entry 0 in each is the
        /// goalkeeper, followed by two defenders, one transition player and two forwards.
        /// </summary>
        private Formation.ePlayerRoles[] TwoOneTwoRoles = new Formation.ePlayerRoles[]
        {
            Formation.ePlayerRoles.GoalKeeper,
            Formation.ePlayerRoles.Defender,
            Formation.ePlayerRoles.Defender,
            Formation.ePlayerRoles.Transition,
            Formation.ePlayerRoles.Forward,
            Formation.ePlayerRoles.Forward,
        };
        /// <summary>
        /// One lineup position per player in the same order, with x and y between 0 and 1 and z
        /// left at 0.
        /// </summary>
        private Vector3[] TwoOneTwoLineUpPos = new Vector3[]
	{
		new Vector3(0.5f, 0.18f, 0.0f),
		new Vector3(0.4f, 0.34f, 0.0f),
		new Vector3(0.6f, 0.34f, 0.0f),
		new Vector3(0.5f, 0.47f, 0.0f),
		new Vector3(0.38f, 0.65f, 0.0f),
		new Vector3(0.62f, 0.65f, 0.0f)
	};
   

        public void Init()
        {
            

            // Must run before any lookup; until then the list is empty and GetSixASideFormation
            // returns null.
            mSixASideFormations.Add(new Formation("2-1-2", TwoOneTwoPos, TwoOneTwoLineUpPos, TwoOneTwoRoles));
           
        }

        public Formation GetSixASideFormation(string FormationName)
        {
            foreach (Formation f in mSixASideFormations)
            {
                if (f.mName == FormationName)
                {
                    return f;
                }
            }
            // An unknown name returns the first formation rather than null.
            if (mSixASideFormations.Count > 0)
            {
                return mSixASideFormations[0];
            }
            return null;
        }

      
    }
}
