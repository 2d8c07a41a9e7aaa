/*
 * Plain C# class outside the Godot node hierarchy, holding no state or behavior.
 */
namespace tpsPowerFantasy;
using Godot;

public class PlayerSkills
{
	
	public PlayerSkills(){ }
	
}
