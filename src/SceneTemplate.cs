/*
 * Bare scene skeleton: Run loops forever, calling SceneControl.StartFrame then EndFrame each
 * frame, and Exit does nothing.
 */
namespace VELRARIO
{
    class SceneTemplate
    {
        public static void Run()
        {
            while (true)
            {
                SceneControl.StartFrame();
                SceneControl.EndFrame();
            }
        }
        public static void Exit()
        {
        }
    }
}
