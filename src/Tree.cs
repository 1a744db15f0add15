/*
 * When the tree dies, it awards 100 XP, shows a notification, then tips 90° over one second and
 * destroys itself.
 */
using DG.Tweening;
using UnityEngine;

public class Tree : Entity {
    public override void Died() {
		base.Died();

		Player.Instance.AddXP(100);
		PlayerUI.Instance.SpawnNotification("+100 XP", "talaste un árbol");

		this.transform.DOLocalRotate(new Vector3(0, 0, 90), 1f).OnComplete(() => Destroy(this.gameObject));
	}
}
