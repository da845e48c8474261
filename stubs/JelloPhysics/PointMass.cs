// Stand-in for the JelloPhysics soft-body library: PointMass (one mass point of a body).
using Microsoft.Xna.Framework;

namespace JelloPhysics
{
    /// <summary>
    /// One point of a body. Force is summed during a step and cleared by World.update after it
    /// has been applied. A Mass of float.PositiveInfinity never moves.
    /// </summary>
    public class PointMass
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Force;
        public float Mass;

        public PointMass(float mass, Vector2 position)
        {
            Mass = mass;
            Position = position;
            Velocity = Vector2.Zero;
            Force = Vector2.Zero;
        }
    }
}
