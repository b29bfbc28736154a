/// <summary>
/// Something that carries a weapon; kept in InterfaceInstances.weaponInstances.
/// </summary>
public interface IWeapon
{
}
