using Info;

/// <summary>
/// Created on first access and kept for the program's lifetime, carrying the chosen level into the
/// next scene.
/// </summary>
public class LevelStartupInfo 
{
	private static LevelStartupInfo _instance;
	public static LevelStartupInfo Instance
	{
		get
		{
			return _instance ?? (_instance = new LevelStartupInfo());
		}
	}

	public LevelData LevelData { get; set; }
}
