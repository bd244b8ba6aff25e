/*
 * Exposes Flip, which takes a direction flag and runs no statements.
 */
using UnityEngine;

public class FlipCard : MonoBehaviour
{
    public void Flip(bool isRight)
    {       
        
    }
}
