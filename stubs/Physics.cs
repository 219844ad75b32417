// A plain stand-in for the Unity engine's physics (not the engine): rigidbodies moved by their
// velocity and gravity in the fixed step, and a SphereCast against box colliders taken as
// axis-aligned boxes. No solver, no contacts.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange
    }

    public class Rigidbody : Component
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        public Vector3 velocity;
        public bool useGravity = true;

        // A velocity change ignores the mass, the only mode the game uses.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force;
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        internal void Step(float deltaTime)
        {
            if (useGravity)
            {
                velocity += gravity * deltaTime;
            }
            transform.position += velocity * deltaTime;
        }
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public struct RaycastHit
    {
        public float distance;
    }

    public static class Physics
    {
        // The sphere's path against each box grown by the radius; a box that already holds the
        // start is not hit, as in the engine.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction.normalized;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
            {
                Vector3 half = box.size / 2 + new Vector3(radius, radius, radius);
                Vector3 from = box.transform.position - half - origin;
                Vector3 to = box.transform.position + half - origin;
                float enter = float.MinValue;
                float exit = float.MaxValue;
                Slab(from.x, to.x, d.x, ref enter, ref exit);
                Slab(from.y, to.y, d.y, ref enter, ref exit);
                Slab(from.z, to.z, d.z, ref enter, ref exit);
                if (enter <= exit && enter >= 0 && enter <= maxDistance && enter < hitInfo.distance)
                {
                    hitInfo.distance = enter;
                }
            }
            return hitInfo.distance <= maxDistance;
        }

        static void Slab(float from, float to, float direction, ref float enter, ref float exit)
        {
            if (direction == 0)
            {
                if (from > 0 || to < 0)
                {
                    enter = float.MaxValue;
                }
                return;
            }
            float a = from / direction;
            float b = to / direction;
            enter = Math.Max(enter, Math.Min(a, b));
            exit = Math.Min(exit, Math.Max(a, b));
        }
    }
}
