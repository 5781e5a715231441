/*
 * Starts a loop on Start that calls MonsterScript.instance.AcidMonster with this position and 2.5f
 * every half second.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Acid : MonoBehaviour {
	public virtual void Start ()
	{
		StartCoroutine(Idle());
	}
	public virtual IEnumerator Idle ()
	{
		while(true)
		{
			// The wait comes first, so the first call happens half a second after Start.
			yield return new WaitForSeconds (0.5f);
			MonsterScript.instance.AcidMonster(transform.position,2.5f);
		}
	}
	public virtual void Main ()
	{
	}
}
