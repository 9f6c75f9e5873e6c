using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Calcule les positions et rotations des panels selon une courbe haute 100%,
/// par-dessus le GridLayoutGroup Unity en conservant le même layout X/Y.
///
/// Principe : GridLayoutGroup calcule déjà les positions grille plates.
/// On lit la position Y de chaque cellule (qui dépend de la rangée),
/// puis on applique un arc parabolique qui monte/descend selon l'angle de chaque colonne.
/// </summary>
[ExecuteAlways]
public class CurvedGridLayoutCorrector : MonoBehaviour
{
    // ------------------------------------------------
    [Header("= COURBE =")]
    [Tooltip("Rayon de la courbe en pixels canvas. Plus grand = courbe plus douce.")]
    public float radius = 1000f;

    [Tooltip("Angle total occupé par la rangée (degrés). Ex: 60 = 30° de chaque côté du centre.")]
    public float totalAngleDegrees = 60f;

    [Tooltip("Appliquer la rotation des panels pour qu'ils suivent la tangente de la courbe")]
    public bool rotateWithCurve = true;

    // ------------------------------------------------
    [Header("= OPTIONS =")]
    [Tooltip("Nombre de colonnes du GridLayoutGroup")]
    public int columnCount = 7;

    [Tooltip("Applique en temps réel dans l'Editor")]
    public bool applyInEditor = true;

    [Tooltip("Désactive le GridLayoutGroup automatiquement (nécessaire pour que ce script prenne le contrôle)")]
    public bool disableGridLayout = true;

    // ------------------------------------------------
    [Header("= OFFSET GLOBAL =")]
    [Tooltip("Décalage Y global appliqué à tous les panels (pour ajuster la hauteur)")]
    public float globalOffsetY = 0f;

    [Tooltip("Décalage vertical supplémentaire sur les rangées (0 = rangée 1, 1 = rangée 2...)")]
    public float rowOffsetY = 0f;

    // ------------------------------------------------
    private GridLayoutGroup  _glg;
    private RectTransform    _gridRect;
    private bool             _waitingForLayout = false;

    private void OnEnable()
    {
        // Coroutines don't resume outside play mode, so there LateUpdate applies the curve at once.
        if (Application.isPlaying)
            StartCoroutine(InitAfterLayout());
    }

    /// <summary>
    /// Turning the group back on restores the flat grid when the curve stops being applied.
    /// </summary>
    private void OnDisable()
    {
        // Réactive le GLG quand on désactive le script (propre)
        if (_glg != null)
            _glg.enabled = true;
    }

    /// <summary>
    /// On attend que Unity ait calculé le GridLayoutGroup normalement,
    /// puis on lit les positions calculées et on les corrige.
    /// </summary>
    private System.Collections.IEnumerator InitAfterLayout()
    {
        // While this flag is set LateUpdate skips the curve, so the first pass reads a finished
        // canvas layout.
        _waitingForLayout = true;

        // Attendre que le Canvas ait fini son layout pass
        yield return new WaitForEndOfFrame();

        _waitingForLayout = false;
        ApplyCurve();
    }

    private void LateUpdate()
    {
        if (!applyInEditor && !Application.isPlaying) return;
        // When GridLayoutGroup is present and disableGridLayout is off, both it and this script
        // set positions every frame; this script runs later and wins.
        if (_waitingForLayout) return;
        ApplyCurve();
    }

    private void ApplyCurve()
    {
        // Component lookups are cached lazily here because the method also runs from LateUpdate in
        // edit mode, where OnEnable may not have run first.
        if (_gridRect == null) _gridRect = GetComponent<RectTransform>();
        if (_glg == null)      _glg      = GetComponent<GridLayoutGroup>();
        if (_gridRect == null) return;

        int childCount = _gridRect.childCount;
        if (childCount == 0) return;

        // Désactiver le GLG pour qu'il ne repositionne plus
        if (_glg != null && disableGridLayout && _glg.enabled)
            _glg.enabled = false;

        // A partir d'ici on contrôle totalement les positions
        Vector2 cellSize  = _glg != null ? _glg.cellSize : new Vector2(150, 200);
        Vector2 spacing   = _glg != null ? _glg.spacing  : Vector2.zero;

        // Grille plate : calcul du stride en X et Y
        // colonnes régulières sur X
        float colWidth = cellSize.x + spacing.x;
        // rangées sur Y (vers le bas donc négatif)
        float rowHeight = cellSize.y + spacing.y;

        // Angle par colonne (entre chaque colonne successive)
        float anglePerColumn = columnCount > 1
            ? totalAngleDegrees / (columnCount - 1)
            : 0f;

        // The arc is centred on the grid pivot, e.g. 60° over 7 columns gives -30, -20, ... +30
        // with 10° steps.
        float startAngle = -totalAngleDegrees / 2f;

        // Partial last rows round up, e.g. 9 children over 7 columns gives 2 rows; a columnCount
        // of 0 or less would make this and the column index below invalid.
        int rowCount = Mathf.CeilToInt((float)childCount / columnCount);

        for (int i = 0; i < childCount; i++)
        {
            RectTransform child = _gridRect.GetChild(i) as RectTransform;
            if (child == null) continue;

            // Children fill columns left to right, then wrap to the next row, in sibling order.
            int col = i % columnCount;
            int row = i / columnCount;

            // --- Angle horizontal de cette colonne ---
            float angleDeg = startAngle + col * anglePerColumn;
            float angleRad = angleDeg * Mathf.Deg2Rad;

            // --- Calcul X et Y sur l'arc ---
            // Y vient du bas de la carte → centre de la carte = y du panel
            // On projette le panel sur un arc de rayon "radius"
            float arcX = Mathf.Sin(angleRad) * radius;
            // Cos starts at 1 in the middle column, so subtracting 1 keeps that column at y = 0;
            // with radius 1000 and 30° the outer columns drop by about 134 px.
            float arcY = (Mathf.Cos(angleRad) - 1f) * radius; // 0 au centre, négatif sur les côtés

            // Rangée : on ajoute l'offset Y de la rangée (rangées descendent)
            float yRow = -row * rowHeight + globalOffsetY + row * rowOffsetY;

            Vector2 arcPos = new Vector2(arcX, arcY + yRow);

            child.anchoredPosition = arcPos;
            // Size is forced to the cell size so cards keep GridLayoutGroup dimensions once the
            // group is turned off.
            child.sizeDelta        = cellSize;

            // --- Rotation tangente ---
            if (rotateWithCurve)
            {
                // The Z rotation is negated so a card right of centre (positive angle) tilts
                // clockwise, following the tangent of the arc.
                Quaternion rot = Quaternion.Euler(0f, 0f, -angleDeg);
                child.localRotation = rot;
            }
            else
            {
                child.localRotation = Quaternion.identity;
            }
        }
    }
}
