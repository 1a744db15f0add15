/// <summary>
/// A held item that an entity can attack with; bots call it instead of player input.
/// </summary>
public interface IWeapon {
    void Attack(Entity entity);
}
