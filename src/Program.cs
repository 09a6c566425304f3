using System;

namespace VELRARIO
{
    class Program
    {
        /// <summary>
        /// Plays the scene that the first argument names by its class name, VELRARIO_Outdoors when
        /// there is none. The scenes' Run loops never return; SceneControl ends the process.
        /// </summary>
        static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : nameof(VELRARIO_Outdoors);
            switch (scene)
            {
                case nameof(VELRARIO_Outdoors):
                    SceneControl.CheckForExit = VELRARIO_Outdoors.CheckForExit;
                    SceneControl.Exit = VELRARIO_Outdoors.Exit;
                    VELRARIO_Outdoors.Run();
                    break;
                case nameof(SceneTemplate):
                    SceneControl.Exit = SceneTemplate.Exit;
                    SceneTemplate.Run();
                    break;
                default:
                    Console.Error.WriteLine($"Unknown scene: {scene}. Scenes: {nameof(VELRARIO_Outdoors)}, {nameof(SceneTemplate)}");
                    return 1;
            }
            return 0;
        }
    }
}
