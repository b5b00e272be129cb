// Stand-in for UnityEngine's colliders and physics queries: colliders keep their shape; there is no physics world.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
	}

	public static class Physics2D
	{
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
	}
}
