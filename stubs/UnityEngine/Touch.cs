// Stand-in for UnityEngine.Touch (Unity engine): one finger's touch state.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }
}
