using UnityEngine;

/// <summary>
/// The scenes in build order: a first scene that loads the main menu, as a splash screen would, the
/// three scenes the scripts load by name, then the TextMeshPro samples.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Host.AddScene("Splash", () => Kit.Add<ASyncLoader>("Loader").sceneName = "Main Menu");
        Host.AddScene("Main Menu", MainMenuScene.Build);
        Host.AddScene("Map Editor", MapEditorScene.Build);
        Host.AddScene("Map Player", MapPlayerScene.Build);
        Host.AddScene("TMP Samples", TmpSamplesScene.Build);
    }
}
