using UnityEngine;

public class MonsterScript : MonoBehaviour
{
	public static MonsterScript instance;
	public float health = 100.0f;
	public float acidDamage = 10.0f;

	void Awake ()
	{
		instance = this;
	}

	// Acid calls this every half second: the monster loses health while it stands within radius.
	public void AcidMonster (Vector3 position, float radius)
	{
		if (Vector3.Distance (transform.position, position) <= radius)
			health -= acidDamage;
	}
}
