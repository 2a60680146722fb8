// Stand-in for the Unity engine's assertions (not the real engine): the namespace with its Assert class; the game imports it and calls nothing in it.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
