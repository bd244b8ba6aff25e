/// <summary>
/// Pairs a proposed lineup swap, one player out and one in, with the lineup synergy computed before
/// and after it. The constructor only stores the four values.
/// </summary>
public class LineupSwapSuggestion {
    public LineupSynergyInfo synergyBefore=null;
    public LineupSynergyInfo synergyAfter=null;
    public PlayerInfo swapOut = null;
    public PlayerInfo swapIn  = null;

    public LineupSwapSuggestion(LineupSynergyInfo synergyBefore,LineupSynergyInfo synergyAfter,PlayerInfo swapOut,PlayerInfo swapIn){
        this.synergyBefore = synergyBefore;
        this.synergyAfter  = synergyAfter;
        this.swapOut = swapOut;
        this.swapIn  = swapIn;
    }
}
