using System;
using DiscordRPC;

/// <summary>
/// Shows in Discord where the player is: the menu, the editor or a map. The application id comes
/// from the DISCORD_APPLICATION_ID setting; without one nothing is shown.
/// </summary>
public class DiscordPresence
{
    private readonly DiscordRpcClient client;

    public DiscordPresence()
    {
        string applicationId = Environment.GetEnvironmentVariable("DISCORD_APPLICATION_ID");
        if (string.IsNullOrWhiteSpace(applicationId))
        {
            return;
        }
        client = new DiscordRpcClient(applicationId);
        client.Initialize();
    }

    public void OnMenuEnter()
    {
        client?.SetPresence(new RichPresence()
        {
            Details = "In the menu",
            Timestamps = Timestamps.Now
        });
    }

    public void OnEditorEnter(string mapName)
    {
        client?.SetPresence(new RichPresence()
        {
            Details = "Editing a map",
            State = mapName,
            Timestamps = Timestamps.Now
        });
    }

    public void OnMapStart(string title, string artist, long lengthSeconds)
    {
        client?.SetPresence(new RichPresence()
        {
            Details = title,
            State = "by " + artist,
            Timestamps = Timestamps.FromTimeSpan(lengthSeconds)
        });
    }
}
