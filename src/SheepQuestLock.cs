/*
 * Lures the awake sheep, found by its SheepQuestIntro component, to this object. It sets itself as
 * the walker's target, polls until the sheep arrives, then shows the particles and puts the sheep
 * to sleep.
 */
using UnityEngine;
using System.Collections;
using QuateVia.adventuremap.serialization;

public class SheepQuestLock : MonoBehaviour {

	public ParticleSystem particles;
	SheepQuestIntro sheep;
	WalkAroundQuest walker;

	void Start () {

	}
	
	void Update () {
		
	}

	public void AttractSheep(){
		sheep = GameObject.FindObjectOfType<SheepQuestIntro>();

        walker = sheep.GetComponent<WalkAroundQuest>( );

        // Only an awake walker is sent; a stop distance of 0.1 lets it come close enough for the
        // arrival check.
        if (walker != null && walker.isWake()){

            StartCoroutine(reachedTarget(walker));

            walker.target = this.GetComponent<IdentifiableMapObject>();

            walker.StopDistance = 0.1f;
        }
	}

    System.Collections.IEnumerator reachedTarget(WalkAroundQuest walker)
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            var diff = this.transform.position - walker.transform.position;
            diff.y = 0;
            // Arrival is checked once a second on the ground plane: a squared distance below 2.5
            // means within about 1.58 units.
            if ( diff.sqrMagnitude < 2.5f )
            {
                particles.gameObject.SetActive(true);
                yield return new WaitForSeconds(2);
                walker.Sleep(true);
                break;
            }
        }
    }
}
