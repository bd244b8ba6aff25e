/*
 * Forwards this Animator's IK pass to the Goalie found on this object or a parent, if there is
 * one.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class GoalieIk : MonoBehaviour {
	protected Goalie _goalie;
	protected Animator _animator;

	protected void Start () {
		_goalie = GetComponentInParent<Goalie>();
		_animator = GetComponent<Animator>();
	}

	protected void OnAnimatorIK (int layerIndex) {
		if (_goalie != null) {
			_goalie.OnAnimatorIK(layerIndex);
		}
	}
}
