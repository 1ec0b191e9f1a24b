using System;
using System.IO;
using DalsaVia;

/// <summary>
/// The data layer on its own, in the current folder: the user theme saved as a preset, exported
/// to a file, deleted and imported back; a second import of the same file is refused.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("Usage: ThemesExample.exe PRESET-NAME");
            return;
        }
        string name = args[0], file = name + ".zip";
        ThemeManager.LoadUserThemeInfo();
        ThemeManager.SaveUserThemeAs(name);
        File.Delete(file);
        ThemeManager.CompressThemeToFile(ThemeManager.LoadThemeInfo(name), file);
        ThemeManager.DeleteTheme(name);
        Console.WriteLine("Exported " + name + " to " + file + "; presets left: " + ThemeManager.GetThemeNames().Length);

        string imported = ThemeManager.LoadThemeNameAndExtractThemeFromFile(file);
        Console.WriteLine("Imported " + imported + "; presets: " + string.Join(", ", ThemeManager.GetThemeNames()));
        Console.WriteLine("Resource files of " + imported + ": " +
            Directory.GetFiles(ThemePaths.GetThemeResourcesPath(imported), "*", SearchOption.AllDirectories).Length);
        try
        {
            ThemeManager.LoadThemeNameAndExtractThemeFromFile(file);
        }
        catch (Exception e)
        {
            Console.WriteLine("Importing it again: " + e.Message);
        }
    }
}
