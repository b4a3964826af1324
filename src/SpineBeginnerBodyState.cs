/*
 * Lists the body states Idle, Running and Jumping, implicitly numbered 0 to 2.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public enum SpineBeginnerBodyState
{
	Idle,
	Running,
	Jumping
}
