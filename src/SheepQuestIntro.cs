/*
 * Empty marker component; SheepQuestLock finds the sheep by looking up this type.
 */
using UnityEngine;

public class SheepQuestIntro : MonoBehaviour {
}
