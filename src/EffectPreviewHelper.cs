/*
 * Runs an in-scene effect preview: keys 0, 1 and 2 start the preview case at that index, and Space
 * or a left click pushes currentColor onto every ParticleColorChanger in the scene. A case hides
 * its gem icons, puts a tinted shatter emitter on each icon and a tinted slash emitter at the
 * case's spawn position, and with randomPositionSpawn also scatters 2 to 5 extra slashes over the
 * rectangle the icons span. A per-case busy flag blocks restarts until a coroutine waits
 * previewDuration, re-enables the icons and clears the flag. Tinting replaces only RGB and keeps
 * each system's own start alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EffectPreviewHelper : MonoBehaviour
{
    public Color currentColor;
    public Canvas previewCanvas;
    /// <summary>
    /// Indexed by the number keys, so entries 0, 1 and 2 must exist here and in isPreviewingCase.
    /// </summary>
    [SerializeField] private List<PreviewParts> previewCases;
    public float previewTime=1.5f;
    //Preview if is playing
    private List<bool> isPreviewingCase = new List<bool>();
    /// <summary>
    /// Scratch list, refilled and emptied within each SetParticleColor call.
    /// </summary>
    List<ParticleColorChanger> particleList = new List<ParticleColorChanger>();
    void Start()
    {
        foreach (var item in previewCases)
        {
            isPreviewingCase.Add(false);
        }
    }

    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0))
        {
            SetParticleColor();
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            PlayPreviewCase(1);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            PlayPreviewCase(2);
        }
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            PlayPreviewCase(0);
        }
    }


    public void SetCurrentColor(Color color)
    {
        currentColor =color;
    }

    private void SetParticleColor()
    {
        foreach (var particleColor in FindObjectsOfType<ParticleColorChanger>())
        {
            particleList.Add(particleColor);
        }

        if (particleList.Count == 0)
            return;


        for (int i = 0; i < particleList.Count; i++)
        {
            foreach (var item in particleList[i].particlesToTint)
            {
                var main = item.main;

                var startGradientColors = main.startColor.color;
                var startGradientColorsAplha = startGradientColors.a;
                // currentColor's own alpha is overwritten each pass, so afterwards it holds the
                // last system's alpha.
                currentColor.a = startGradientColorsAplha;

                main.startColor = currentColor;
            }
        }
        // Emptied so the next call does not tint this call's entries again.
        particleList.Clear();
    }
    
    public void PlayPreviewCase(int caseIndex)
    {
        //return if the preview is already in process
        if (isPreviewingCase[caseIndex])
            return;
        
        // Set before spawning so key presses during the preview are ignored until RestorePreview
        // clears it.
        isPreviewingCase[caseIndex] = true;
        
        //RandomBounds preview
        if (previewCases[caseIndex].randomPositionSpawn)
        {
            Rect onlyIcons = CalculateEffectSpawnBounds(previewCases[caseIndex].gemIcons);
            
            SpawnPreviewParticlesByCase(caseIndex,onlyIcons);
        }
        else
        {
            SpawnPreviewParticlesByCase(caseIndex);
        }
    }

    /// <summary>
    /// bounds defaults to Rect.zero, which skips the random scatter; icons all at (0,0) give
    /// Rect(0,0,0,0), which also skips it.
    /// </summary>
    private void SpawnPreviewParticlesByCase(int caseIndex, Rect bounds=default)
    {
        Color selectedColor = previewCases[caseIndex].previewColor;
        
        if (bounds!=Rect.zero)
        {
            
            StartCoroutine(SpawnObjectsRandomly(previewCases[caseIndex].slashEffectPrefab, bounds,selectedColor));
        }

        // Tinted once at the root, so each clone made from it below carries the same tint.
        GameObject shatterEmitter = Instantiate(previewCases[caseIndex].shatterEffectPrefab);
        TintParticlesForCase(shatterEmitter.GetComponent<ParticleColorChanger>().particlesToTint,selectedColor);
        
        foreach (var icon in previewCases[caseIndex].gemIcons)
        {
            icon.enabled = false;
            Instantiate(shatterEmitter, icon.transform);
        }

        GameObject slashEmitter = Instantiate(previewCases[caseIndex].slashEffectPrefab,
            previewCases[caseIndex].spawnPosition);
        
        TintParticlesForCase(slashEmitter.GetComponent<ParticleColorChanger>().particlesToTint,selectedColor);


        // Restoring runs on its own timer, separate from the scatter coroutine's lifetime.
        StartCoroutine(WaitTillPreviewFinish(caseIndex));
    }
    
    private IEnumerator WaitTillPreviewFinish(int caseIndex)
    {
        yield return new WaitForSeconds(previewCases[caseIndex].previewDuration);
        RestorePreview(caseIndex);
    }
    private void RestorePreview(int caseIndex)
    {
        foreach (var icon in previewCases[caseIndex].gemIcons)
        {
            icon.enabled = true;
        }
        isPreviewingCase[caseIndex]=false;
    }
    private void TintParticlesForCase(List<ParticleSystem> psList, Color previewColor)
    {
        foreach (var particle in psList)
        {
            var main = particle.main;

            var startGradientColors = main.startColor.color;
            float startGradientColorsAplha = startGradientColors.a;
            Color selectedColor = previewColor;

            // previewColor's alpha is ignored; only its RGB replaces the start color.
            main.startColor = new Color(selectedColor.r, selectedColor.g, selectedColor.b, startGradientColorsAplha);
        }
    }
    
    //Random bound preview
    private IEnumerator SpawnObjectsRandomly(GameObject objectToSpawn,Rect bounds, Color tintColor=default)
    {
        
        // Integer Random.Range excludes the maximum, giving 2 to 5 spawns.
        int rndAmount = Random.Range(2, 6);
        
        //Setting the random bound parent
        GameObject randomBoundsObject = new GameObject("TransformParent");
        randomBoundsObject.transform.SetParent(previewCanvas.transform,false);
        // Added after parenting; spawned objects are placed in this object's local space, like the
        // icon localPositions behind bounds.
        randomBoundsObject.AddComponent<RectTransform>();
        RectTransform randomBounds = randomBoundsObject.GetComponent<RectTransform>();
        
        for (int i = 0; i < rndAmount; i++)
        {
            // Float Random.Range includes both ends, so x lies in [xMin, xMax].
            float xPoint = Random.Range(bounds.xMin, bounds.xMax);
            float yPoint = Random.Range(bounds.yMin, bounds.yMax);
            
            var spawnedObject = Instantiate(objectToSpawn, randomBounds);
            spawnedObject.transform.localPosition = new Vector2(xPoint,yPoint);
            
            TintParticlesForCase(spawnedObject.GetComponent<ParticleColorChanger>().particlesToTint,tintColor);
            
            float randomDelay = Random.Range(0f, 0.2f);
            yield return new WaitForSeconds(randomDelay);
        }
        // One second after the last spawn the parent goes, taking all scattered children with it.
        yield return new WaitForSeconds(1);
        Destroy(randomBoundsObject);

    }

    //Calculating the spawn bounds from the icon positions
    private Rect CalculateEffectSpawnBounds(List<Image> imageList)
    {
        // Opposite extremes let the first icon set all four; an empty list leaves them, giving a
        // negative, non-finite size.
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        foreach (var imageComponent in imageList)
        {
            if(minX>imageComponent.rectTransform.localPosition.x)
                minX=imageComponent.rectTransform.localPosition.x;
            if(maxX<imageComponent.rectTransform.localPosition.x)
                maxX=imageComponent.rectTransform.localPosition.x;
        
            if(minY>imageComponent.rectTransform.localPosition.y)
                minY=imageComponent.rectTransform.localPosition.y;
            if(maxY<imageComponent.rectTransform.localPosition.y)
                maxY=imageComponent.rectTransform.localPosition.y;
        }

        float rectDifferenceX = maxX - minX;
        float rectDifferenceY = maxY - minY;

        // Example: icons at (-50,20), (30,-10), (10,40) give Rect(-50,-10,80,50).
        Rect result = new Rect(minX, minY, rectDifferenceX, rectDifferenceY);
        return result;
    }
}
