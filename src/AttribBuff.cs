/*
 * Holds a buff amount and the number of turns it lasts.
 */
using UnityEngine;

public class AttribBuff {
    public int amt;
    public int remaining;
	
    public AttribBuff() {
        
    }

    public void Set(int amount, int turns) {
        amt = amount;
        remaining = turns;
    }
}
