/*
 * On death, scatters a random number of smoke puffs, from minEmission up to one less than
 * maxEmission, at points inside a sphere of radius explosionSize around this object, using the
 * Target's smoker.
 */
using UnityEngine;

public class DeathEffect : MonoBehaviour 
{
	public float explosionSize = 10;
	public float explosionTime = 1;
	public int minEmission = 10;
	public int maxEmission = 20;
	
	Target targ;

	// Use this for initialization
	public void Awake () 
	{
		targ = GetComponent(typeof(Target)) as Target;
	}

	public void OnDeath () 
	{
		SmokingTarget smoke = targ.smoker;
		Transform me = transform;
		
        int puffCount = Random.Range(minEmission,maxEmission);
       	for(int i=0;i<puffCount;i++) {
       		if(smoke!=null) {
	    		smoke.Emit(me.position + (Random.insideUnitSphere * explosionSize), me, targ);
	    	}
        }
	}
}
