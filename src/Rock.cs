/*
 * An Entity that, on death, gives the player 50 XP, shows a notification and destroys itself.
 */
using UnityEngine;

public class Rock : Entity
{
    public override void Damaged(float dm)
    {
        base.Damaged(dm);
    }
    
    public override void Died()
    {
        base.Died();
        Player.Instance.AddXP(50);
        PlayerUI.Instance.SpawnNotification("+50 XP", "picaste una piedra");
        Destroy(gameObject);
    }
}
