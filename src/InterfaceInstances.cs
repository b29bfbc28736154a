/*
 * Shared static registries of health, weapon and team objects, plus a death callback that any code
 * can subscribe to or raise.
 */
using UnityEngine;
using System.Collections.Generic;

public static class InterfaceInstances
{
	public static List<IHealth> healthInstances = new List<IHealth>(12);
	public static List<IWeapon> weaponInstances = new List<IWeapon>(12);
	public static List<ITeam> teamInstances = new List<ITeam>(12);
	public static System.Action<IHealth> onDeath;
}
