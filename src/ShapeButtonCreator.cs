/*
 * Builds one button per sprite in the editor manager's shape and letter arrays, from a shared
 * prefab, under the matching container. Each button shows its sprite, and a click passes its index
 * to the manager through SetShape or SetLetter. Nothing is built if the manager or the prefab is
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShapeButtonCreator : MonoBehaviour
{
    public EmblemEditorManager editorManager;
    public GameObject buttonPrefab;
    public Transform shapesContainer;
    public Transform lettersContainer;

    void Start()
    {
        Debug.Log("ShapeButtonCreator Start");
        
        if (editorManager == null)
        {
            Debug.LogError("ERREUR: editorManager n'est pas assigné!");
            return;
        }
        
        if (buttonPrefab == null)
        {
            Debug.LogError("ERREUR: buttonPrefab n'est pas assigné!");
            return;
        }
        
        Debug.Log($"Création de {editorManager.shapeSprites.Length} boutons de formes");
        CreateShapeButtons();
        
        Debug.Log($"Création de {editorManager.letterSprites.Length} boutons de lettres");
        CreateLetterButtons();
    }

    void CreateShapeButtons()
    {
        for (int i = 0; i < editorManager.shapeSprites.Length; i++)
        {
            // A copy per pass is needed because the lambda would otherwise capture the single loop
            // variable, and every button would pass its final value.
            int index = i;
            CreateButton(
                editorManager.shapeSprites[i],
                shapesContainer,
                () => {
                    Debug.Log($">>> Bouton de forme cliqué! Index: {index}");
                    editorManager.SetShape(index);
                }
            );
        }
    }

    void CreateLetterButtons()
    {
        for (int i = 0; i < editorManager.letterSprites.Length; i++)
        {
            int index = i;
            CreateButton(
                editorManager.letterSprites[i],
                lettersContainer,
                () => {
                    Debug.Log($">>> Bouton de lettre cliqué! Index: {index}");
                    editorManager.SetLetter(index);
                }
            );
        }
    }

    void CreateButton(Sprite sprite, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        GameObject buttonObj = Instantiate(buttonPrefab, parent);
        // Reads sprite.name, so a null entry in the arrays throws here and ends Start before the
        // remaining buttons are made.
        buttonObj.name = sprite.name + "_Button";

        Debug.Log($"Création du bouton : {buttonObj.name}");

        // Le sprite est sur l'enfant "Icon"
        Transform iconTransform = buttonObj.transform.Find("Icon");
        // Find looks only at direct children named exactly Icon.
        if (iconTransform != null)
        {
            Image buttonImage = iconTransform.GetComponent<Image>();
            if (buttonImage != null)
            {
                buttonImage.sprite = sprite;
                buttonImage.preserveAspect = true;
                Debug.Log($"  - Sprite assigné à Icon");
            }
            else
            {
                Debug.LogWarning($"  - Icon n'a pas de component Image!");
            }
        }
        else
        {
            Debug.LogWarning($"  - Icon non trouvé! Recherche dans tous les enfants...");
            // GetComponentsInChildren lists the object's own Image before its children's, so index
            // 1 is taken as the first child Image rather than the button background; inactive
            // children are not included.
            Image[] images = buttonObj.GetComponentsInChildren<Image>();
            if (images.Length > 1)
            {
                images[1].sprite = sprite;
                images[1].preserveAspect = true;
                Debug.Log($"  - Sprite assigné à la 2ème Image");
            }
            else
            {
                Debug.LogError($"  - Impossible de trouver une Image pour le sprite!");
            }
        }

        // Ajouter le onClick au Button
        Button button = buttonObj.GetComponent<Button>();
        // The root is checked first, then its children, so a prefab whose Button sits lower still
        // gets the listener.
        if (button == null)
        {
            Debug.LogWarning($"  - Button non trouvé sur l'objet racine, recherche dans les enfants...");
            button = buttonObj.GetComponentInChildren<Button>();
        }
        
        if (button != null)
        {
            // Added at runtime, alongside any listeners already set on the prefab.
            button.onClick.AddListener(onClick);
            Debug.Log($"  - Listener ajouté au Button");
        }
        else
        {
            Debug.LogError($"  - ERREUR: Aucun Button trouvé! Le clic ne fonctionnera pas!");
        }
    }
}
