namespace Example
{
    public static partial class Scenes
    {
        static void RobotTutorial()
        {
        }

        static void OldTutorial()
        {
        }
    }
}
