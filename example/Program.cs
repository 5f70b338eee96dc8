// The start: boots into the main menu as the game does, with Unity's part played by the
// engine stand-in, and prints the log that the transition writes.
using BeastBreaker;
using BeastBreaker.Data;
using Galnefen;
using UnityEngine;
using UnityEngine.SceneManagement;

PlayerLoop.Reset();
Boot.RegisterScenes();
var transitioner = Boot.CreateTransitioner();
var overlay = transitioner.GetComponentInChildren<LoadingOverlayView>();

transitioner.TransitionToScene(SceneID.MainMenu, new SceneData("new game"));

for (var frame = 0; frame < 600; frame++)
{
    PlayerLoop.Frame();
    if (SceneManager.GetActiveScene().name == "MainMenu" && transitioner.sceneIsSetUp && overlay.isClosed && !GalnefenInput.I.isDisabled)
    {
        Debug.Log($"Booted into {transitioner.GetCurrentSceneID()} after {frame + 1} frames ({Time.time:F2} s of game time)");
        return 0;
    }
}

Debug.LogError("The main menu was not set up within 600 frames");
return 1;
