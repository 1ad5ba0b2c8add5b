using UnityEngine;

// The client's start program: does the engine's part that the scene did, one GameObject with
// the Planner component, then runs the engine stand-in's player loop until Application.Quit.
static class Start
{
    static int Main()
    {
        new GameObject("Planner").AddComponent<OfficePlanner.Planner>();
        return PlayerLoop.Run();
    }
}
