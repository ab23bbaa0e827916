/// <summary>
/// Groups a Base character with its First, Midle, End and Single variants plus two flags.
/// </summary>
public class CharacterMapInfo
{ 
	public char Base {get;set;}
	public char First {get;set;}
	public char Midle {get;set;}
	public char End {get;set;}
	public char Single {get;set;}
	public bool IsCharacterBreaker{ get; set;} 
	public bool IsSpace{ get; set;} 
}
