/*
 * Turns one match result into particle effects by asking each registered effect whether it
 * applies, then playing every effect that does. One shared instance is created on the first access
 * to Instance. The constructor fixes which effects exist and the order they play in.
 */
using System.Collections.Generic;
using UnityEngine;

//This will handle all logic related to between match3 results and vfx of the match w/ matching animations
public class BoardVFXController
{
    private List<BaseBoardVFX> baseVFX = new List<BaseBoardVFX>();

    private static BoardVFXController instance = null;
    public static BoardVFXController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BoardVFXController();
            }
            return instance;
        }
    }

    public BoardVFXController()
    {
        baseVFX.Add(new Horizontal3BoardVFX());
        baseVFX.Add(new Horizontal5BoardVFX());
        baseVFX.Add(new Vertical3BoardVFX());
        baseVFX.Add(new Vertical5BoardVFX());
        baseVFX.Add(new VerticalStripeBoardVFX());
        baseVFX.Add(new HorizontalStripeBoardVFX());
        baseVFX.Add(new WrappedExplosionsBoardVFX());
    }

    /// <summary>
    /// All CanApply checks run before any OnApply, so a playing effect cannot change which others
    /// are chosen. Chosen effects then play in registration order.
    /// </summary>
    public void ProccessVFX(Match3Results results, Transform vfxParent)
    {
        List<BaseBoardVFX> toApplyVFX = new List<BaseBoardVFX>();
        foreach (var vfx in baseVFX)
        {
            if (vfx.CanApply(results))
            {
                toApplyVFX.Add(vfx);
            }
        }

        toApplyVFX.ForEach((r) => { r.OnApply(results, vfxParent); });
    }
}
