/*
 * Empty MonoBehaviour that Football returns through its static playbook accessor.
 */
using UnityEngine;

public class Playbook : MonoBehaviour 
{
}
