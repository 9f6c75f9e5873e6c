/*
 * Shows an icon next to each configured control row for the input currently bound to an action in
 * the "Player" map, and lets the player rebind that input interactively. At Start, saved binding
 * overrides are applied first. Then the active device family is detected, each ControlBinding's
 * index into its action's bindings is resolved, and each row's RightArrow button is wired and
 * drawn. Update keeps polling devices so icons switch between keyboard and gamepad families as
 * devices change. A click starts a rebinding operation; when it completes, the row is redrawn and
 * the overrides are written as JSON through SaveManager, while ResetToDefaults clears them and
 * rebuilds the rows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using TMPro;

public class ControlRebindingManager : MonoBehaviour
{
    [Header("UI References")]
    public GameObject rebindPanel;
    public TMP_Text rebindPanelText;

    [Header("Control Bindings")]
    public List<ControlBinding> controlBindings;

    [Header("Display Settings")]
    public bool preserveAspect = true;
    /// <summary>
    /// Written to the icon's RectTransform sizeDelta only when a sprite matches, so an unmatched
    /// binding keeps whatever size the Image already had.
    /// </summary>
    public Vector2 imageSize = new Vector2(100, 100); // Adjust this to the size you want

    [Header("Current Controller Type")]
    public ControllerType currentControllerType;

    // ==================== MOUSE SPRITES ====================
    [Header("=== MOUSE SPRITES ===")]
    public Sprite mouseLeftSprite;
    public Sprite mouseRightSprite;
    public Sprite mouseMiddleSprite;
    public Sprite mouseScrollSprite;

    // ==================== KEYBOARD SPRITES - LETTERS ====================
    [Header("=== KEYBOARD SPRITES - LETTRES ===")]
    public Sprite aKeySprite;
    public Sprite bKeySprite;
    public Sprite cKeySprite;
    public Sprite dKeySprite;
    public Sprite eKeySprite;
    public Sprite fKeySprite;
    public Sprite gKeySprite;
    public Sprite hKeySprite;
    public Sprite iKeySprite;
    public Sprite jKeySprite;
    public Sprite kKeySprite;
    public Sprite lKeySprite;
    public Sprite mKeySprite;
    public Sprite nKeySprite;
    public Sprite oKeySprite;
    public Sprite pKeySprite;
    public Sprite qKeySprite;
    public Sprite rKeySprite;
    public Sprite sKeySprite;
    public Sprite tKeySprite;
    public Sprite uKeySprite;
    public Sprite vKeySprite;
    public Sprite wKeySprite;
    public Sprite xKeySprite;
    public Sprite yKeySprite;
    public Sprite zKeySprite;

    // ==================== KEYBOARD SPRITES - NUMBERS ====================
    [Header("=== KEYBOARD SPRITES - CHIFFRES ===")]
    public Sprite key0Sprite;
    public Sprite key1Sprite;
    public Sprite key2Sprite;
    public Sprite key3Sprite;
    public Sprite key4Sprite;
    public Sprite key5Sprite;
    public Sprite key6Sprite;
    public Sprite key7Sprite;
    public Sprite key8Sprite;
    public Sprite key9Sprite;

    // ==================== KEYBOARD SPRITES - FUNCTION KEYS ====================
    [Header("=== KEYBOARD SPRITES - TOUCHES F ===")]
    public Sprite f1KeySprite;
    public Sprite f2KeySprite;
    public Sprite f3KeySprite;
    public Sprite f4KeySprite;
    public Sprite f5KeySprite;
    public Sprite f6KeySprite;
    public Sprite f7KeySprite;
    public Sprite f8KeySprite;
    public Sprite f9KeySprite;
    public Sprite f10KeySprite;
    public Sprite f11KeySprite;
    public Sprite f12KeySprite;

    // ==================== KEYBOARD SPRITES - SPECIAL KEYS ====================
    [Header("=== KEYBOARD SPRITES - TOUCHES SPÉCIALES ===")]
    public Sprite spaceKeySprite;
    public Sprite enterKeySprite;
    public Sprite escKeySprite;
    public Sprite backspaceKeySprite;
    public Sprite deleteKeySprite;
    public Sprite tabKeySprite;
    public Sprite capsLockKeySprite;
    public Sprite shiftKeySprite;
    public Sprite leftShiftKeySprite;
    public Sprite rightShiftKeySprite;
    public Sprite ctrlKeySprite;
    public Sprite leftCtrlKeySprite;
    public Sprite rightCtrlKeySprite;
    public Sprite altKeySprite;
    public Sprite leftAltKeySprite;
    public Sprite rightAltKeySprite;

    // ==================== KEYBOARD SPRITES - ARROWS ====================
    [Header("=== KEYBOARD SPRITES - FLÈCHES ===")]
    public Sprite arrowUpKeySprite;
    public Sprite arrowDownKeySprite;
    public Sprite arrowLeftKeySprite;
    public Sprite arrowRightKeySprite;

    // ==================== KEYBOARD SPRITES - NUMPAD ====================
    [Header("=== KEYBOARD SPRITES - PAVÉ NUMÉRIQUE ===")]
    public Sprite numpad0Sprite;
    public Sprite numpad1Sprite;
    public Sprite numpad2Sprite;
    public Sprite numpad3Sprite;
    public Sprite numpad4Sprite;
    public Sprite numpad5Sprite;
    public Sprite numpad6Sprite;
    public Sprite numpad7Sprite;
    public Sprite numpad8Sprite;
    public Sprite numpad9Sprite;
    public Sprite numpadEnterSprite;
    public Sprite numpadPlusSprite;
    public Sprite numpadMinusSprite;
    public Sprite numpadMultiplySprite;
    public Sprite numpadDivideSprite;
    public Sprite numpadPeriodSprite;

    // ==================== KEYBOARD SPRITES - OTHER ====================
    [Header("=== KEYBOARD SPRITES - AUTRES ===")]
    public Sprite homeKeySprite;
    public Sprite endKeySprite;
    public Sprite pageUpKeySprite;
    public Sprite pageDownKeySprite;
    public Sprite insertKeySprite;
    public Sprite printScreenKeySprite;
    public Sprite scrollLockKeySprite;
    public Sprite pauseKeySprite;
    public Sprite semicolonKeySprite;
    public Sprite quoteKeySprite;
    public Sprite commaKeySprite;
    public Sprite periodKeySprite;
    public Sprite slashKeySprite;
    public Sprite backslashKeySprite;
    public Sprite leftBracketKeySprite;
    public Sprite rightBracketKeySprite;
    public Sprite minusKeySprite;
    public Sprite equalsKeySprite;
    public Sprite backquoteKeySprite;

    // ==================== XBOX SPRITES ====================
    [Header("=== XBOX SPRITES ===")]
    public Sprite xboxASprite;
    public Sprite xboxBSprite;
    public Sprite xboxXSprite;
    public Sprite xboxYSprite;
    public Sprite xboxLBSprite;
    public Sprite xboxRBSprite;
    public Sprite xboxLTSprite;
    public Sprite xboxRTSprite;
    public Sprite xboxDpadUpSprite;
    public Sprite xboxDpadDownSprite;
    public Sprite xboxDpadLeftSprite;
    public Sprite xboxDpadRightSprite;
    public Sprite xboxLeftStickSprite;
    public Sprite xboxRightStickSprite;
    public Sprite xboxLeftStickPressSprite;
    public Sprite xboxRightStickPressSprite;
    public Sprite xboxStartSprite;
    public Sprite xboxSelectSprite;

    // ==================== PLAYSTATION SPRITES ====================
    [Header("=== PLAYSTATION SPRITES ===")]
    public Sprite psCrossSprite;
    public Sprite psCircleSprite;
    public Sprite psSquareSprite;
    public Sprite psTriangleSprite;
    public Sprite psL1Sprite;
    public Sprite psR1Sprite;
    public Sprite psL2Sprite;
    public Sprite psR2Sprite;
    public Sprite psDpadUpSprite;
    public Sprite psDpadDownSprite;
    public Sprite psDpadLeftSprite;
    public Sprite psDpadRightSprite;
    public Sprite psLeftStickSprite;
    public Sprite psRightStickSprite;
    public Sprite psL3Sprite;
    public Sprite psR3Sprite;
    public Sprite psOptionsSprite;
    public Sprite psShareSprite;
    public Sprite psTouchpadSprite;

    // ==================== STEAM DECK SPRITES ====================
    [Header("=== STEAM DECK SPRITES ===")]
    public Sprite deckASprite;
    public Sprite deckBSprite;
    public Sprite deckXSprite;
    public Sprite deckYSprite;
    public Sprite deckL1Sprite;
    public Sprite deckR1Sprite;
    public Sprite deckL2Sprite;
    public Sprite deckR2Sprite;
    public Sprite deckL4Sprite;
    public Sprite deckR4Sprite;
    public Sprite deckL5Sprite;
    public Sprite deckR5Sprite;
    public Sprite deckDpadUpSprite;
    public Sprite deckDpadDownSprite;
    public Sprite deckDpadLeftSprite;
    public Sprite deckDpadRightSprite;
    public Sprite deckLeftStickSprite;
    public Sprite deckRightStickSprite;
    public Sprite deckLeftTrackpadSprite;
    public Sprite deckRightTrackpadSprite;
    public Sprite deckMenuSprite;
    public Sprite deckViewSprite;

    [Header("Input Action Asset")]
    public InputActionAsset inputActions;

    /// <summary>
    /// Holds the most recently started interactive rebinding. The completion and cancel handlers
    /// dispose it, and OnDestroy disposes it again if it is not null.
    /// </summary>
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;
    /// <summary>
    /// Set when a row's button is clicked so that RebindComplete knows which row to redraw, because
    /// the operation's callback only passes on the action.
    /// </summary>
    private ControlBinding currentBinding;

    /// <summary>
    /// Order matters. Overrides are loaded before any row is drawn, so the first draw already shows
    /// saved bindings through effectivePath. DetectController runs before FindAllBindingIndices, so
    /// a refresh it triggers draws with whatever indices the entries hold at that point.
    /// InitializeAllButtons then redraws every valid row with resolved indices.
    /// </summary>
    private void Start()
    {
        LoadBindings();
        DetectController();
        FindAllBindingIndices();
        InitializeAllButtons();

        // The panel stays hidden after setup until StartRebinding shows it for a rebind.
        if (rebindPanel != null)
        {
            rebindPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Polling every frame is what swaps icons when a gamepad connects or disconnects.
    /// DetectController redraws only when the detected family changes, so an unchanged frame costs
    /// only the name checks.
    /// </summary>
    private void Update()
    {
        DetectController();
    }

    /// <summary>
    /// A connected gamepad always takes priority over keyboard and mouse. Its lowercased device
    /// name is matched by substring in the order written, so a name containing both "dualsense" and
    /// "xbox" resolves to PlayStation. If no gamepad, keyboard or mouse is present, the type is
    /// left unchanged.
    /// </summary>
    private void DetectController()
    {
        if (Gamepad.current != null)
        {
            string gamepadName = Gamepad.current.name.ToLower();

            ControllerType newType = currentControllerType;

            if (gamepadName.Contains("dualshock") || gamepadName.Contains("dualsense") || gamepadName.Contains("playstation"))
            {
                newType = ControllerType.PlayStation;
            }
            else if (gamepadName.Contains("xbox"))
            {
                newType = ControllerType.Xbox;
            }
            else if (gamepadName.Contains("steam") || gamepadName.Contains("deck"))
            {
                newType = ControllerType.SteamDeck;
            }
            else if (gamepadName.Contains("switch") || gamepadName.Contains("pro controller"))
            {
                newType = ControllerType.Switch;
            }
            else
            {
                // Any gamepad whose name contains none of the words above gets the Xbox family.
                // For example, a device named "gamepad" is shown with Xbox sprites.
                newType = ControllerType.Xbox;
            }

            // Redrawing happens only on a change of family, and RefreshAllDisplays then goes
            // through every entry.
            if (newType != currentControllerType)
            {
                currentControllerType = newType;
                RefreshAllDisplays();
            }
        }
        else if (Keyboard.current != null || Mouse.current != null)
        {
            if (currentControllerType != ControllerType.KeyboardMouse)
            {
                currentControllerType = ControllerType.KeyboardMouse;
                RefreshAllDisplays();
            }
        }
    }

    /// <summary>
    /// UpdateButtonDisplay skips entries with no action, no prefab or an index of -1, so this loop
    /// needs no checks of its own.
    /// </summary>
    private void RefreshAllDisplays()
    {
        foreach (var binding in controlBindings)
        {
            UpdateButtonDisplay(binding);
        }
    }

    /// <summary>
    /// Resolves bindingIndex for each entry from its action's bindings list. A composite part is
    /// found by its own name, compared case-insensitively. Otherwise the first binding that is
    /// neither a composite head nor a composite part is taken. The index is not reset before the
    /// search, so an earlier value survives a failed search, and the error is logged only when the
    /// entry still holds -1. An entry whose action is missing is passed over without a log.
    /// </summary>
    private void FindAllBindingIndices()
    {
        foreach (var binding in controlBindings)
        {
            var action = inputActions.FindActionMap("Player").FindAction(binding.actionName);

            if (action != null)
            {
                if (!string.IsNullOrEmpty(binding.compositePartName))
                {
                    // For composite parts, search by name
                    for (int i = 0; i < action.bindings.Count; i++)
                    {
                        // Example: with bindings ["WASD" composite, "up", "down", "left", "right"]
                        // and part name "Up", "up" equals "up" at index 1, so bindingIndex becomes
                        // 1.
                        if (action.bindings[i].name.ToLower() == binding.compositePartName.ToLower())
                        {
                            binding.bindingIndex = i;
                            Debug.Log($"{binding.actionName} - {binding.compositePartName} = index {i}");
                            break;
                        }
                    }
                }
                else
                {
                    // For non-composite, find the first non-composite binding
                    for (int i = 0; i < action.bindings.Count; i++)
                    {
                        // For an action with a composite at 0, its parts at 1 to 4 and a plain key
                        // at 5, this scan skips 0 to 4 and picks 5.
                        if (!action.bindings[i].isComposite && !action.bindings[i].isPartOfComposite)
                        {
                            binding.bindingIndex = i;
                            Debug.Log($"{binding.actionName} = index {i}");
                            break;
                        }
                    }
                }

                if (binding.bindingIndex == -1)
                {
                    Debug.LogError($"Could not find binding index for {binding.actionName} - {binding.compositePartName}");
                }
            }
        }
    }

    /// <summary>
    /// Wires each valid row's RightArrow button to start a rebind for that row, then draws the
    /// row's icon. RightArrow is searched for at any depth below the prefab's root, and a row
    /// without one is logged and skipped.
    /// </summary>
    private void InitializeAllButtons()
    {
        foreach (var binding in controlBindings)
        {
            if (binding.prefab == null || binding.bindingIndex == -1) continue;

            Transform rightArrowTransform = FindChildByName(binding.prefab.transform, "RightArrow");
            if (rightArrowTransform == null)
            {
                Debug.LogError($"RightArrow not found in {binding.prefab.name}");
                continue;
            }

            Button button = rightArrowTransform.GetComponent<Button>();
            if (button != null)
            {
                // The lambda captures this local, so each button stays tied to the entry it was
                // created for.
                ControlBinding capturedBinding = binding;
                // ResetToDefaults calls this method again, and clearing the listeners first keeps
                // a second handler from being added, which would run the rebind handler twice per
                // click.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => OnRebindButtonClicked(capturedBinding));
            }

            // The icon is drawn even when RightArrow has no Button, so a row without one still
            // shows its binding.
            UpdateButtonDisplay(binding);
        }
    }

    /// <summary>
    /// The row is recorded before starting because RebindComplete redraws currentBinding instead of
    /// reading the row from the operation.
    /// </summary>
    private void OnRebindButtonClicked(ControlBinding binding)
    {
        currentBinding = binding;
        StartRebinding(binding.actionName, binding.bindingIndex);
    }

    /// <summary>
    /// Shows the prompt panel, then runs an interactive rebind on one binding slot of the named
    /// action. The panel is shown before the action is looked up.
    /// </summary>
    private void StartRebinding(string actionName, int bindingIndex)
    {
        if (rebindPanel != null)
        {
            rebindPanel.SetActive(true);
            if (rebindPanelText != null)
            {
                rebindPanelText.text = "Press any button...\n(ESC to cancel)";
            }
        }

        var action = inputActions.FindActionMap("Player").FindAction(actionName);
        if (action == null)
        {
            Debug.LogError($"Action {actionName} not found!");
            return;
        }

        // Interactive rebinding is run on a disabled action, and both handlers below enable it
        // again.
        action.Disable();

        // Escape cancels the operation (the library keeps one canceling control) and gamepad Start
        // is left out, so neither can be bound through this screen. After the first matching
        // control, the operation waits 0.1 seconds for a better candidate before completing.
        rebindingOperation = action.PerformInteractiveRebinding(bindingIndex)
            .WithCancelingThrough("<Keyboard>/escape")
            .WithControlsExcluding("<Gamepad>/start")
            .OnMatchWaitForAnother(0.1f)
            .OnComplete(operation => RebindComplete(action))
            .OnCancel(operation => RebindCanceled(action))
            .Start();
    }

    /// <summary>
    /// Runs after the operation has applied the new path as an override, so the effectivePath that
    /// UpdateButtonDisplay reads already returns the new control. The operation is disposed and the
    /// action re-enabled first. Then the row is redrawn and every override in the asset is saved.
    /// </summary>
    private void RebindComplete(InputAction action)
    {
        rebindingOperation.Dispose();
        action.Enable();

        if (rebindPanel != null)
        {
            rebindPanel.SetActive(false);
        }

        UpdateButtonDisplay(currentBinding);
        SaveBindings();
    }

    /// <summary>
    /// A cancel leaves the binding untouched, so nothing is redrawn or saved. The operation is
    /// disposed, the action re-enabled and the panel hidden.
    /// </summary>
    private void RebindCanceled(InputAction action)
    {
        rebindingOperation.Dispose();
        action.Enable();

        if (rebindPanel != null)
        {
            rebindPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Reads the entry's effective path, which is the override when one exists and the default path
    /// otherwise, and shows the matching sprite in the Image under RightArrow.
    /// </summary>
    private void UpdateButtonDisplay(ControlBinding binding)
    {
        var action = inputActions.FindActionMap("Player").FindAction(binding.actionName);
        if (action == null || binding.bindingIndex == -1 || binding.prefab == null) 
        {
            return;
        }

        var bindingInfo = action.bindings[binding.bindingIndex];
        string current = bindingInfo.effectivePath;

        // Find RightArrow by name
        Transform rightArrowTransform = FindChildByName(binding.prefab.transform, "RightArrow");
        if (rightArrowTransform == null)
        {
            return;
        }

        Image displayImage = null;
        TMP_Text displayText = null;

        // Get both Image and TMP_Text from RightArrow's children
        foreach (Transform child in rightArrowTransform)
        {
            if (displayImage == null)
            {
                displayImage = child.GetComponent<Image>();
            }
            if (displayText == null)
            {
                displayText = child.GetComponent<TMP_Text>();
            }
        }

        // Hide the text and display the image instead
        if (displayText != null)
        {
            displayText.text = "";
            displayText.enabled = false;
        }

        if (displayImage != null)
        {
            displayImage.enabled = true;
            displayImage.preserveAspect = preserveAspect;

            Sprite controlSprite = GetSpriteForBinding(current);
            if (controlSprite != null)
            {
                displayImage.sprite = controlSprite;

                RectTransform rectTransform = displayImage.GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    rectTransform.sizeDelta = imageSize;
                }
            }
            else
            {
                Debug.LogWarning($"No sprite found for binding: {current} on {currentControllerType}");
            }
        }
    }

    /// <summary>
    /// Maps a control path to a sprite for the current family by lowercased substring tests. It
    /// returns the first hit in the order written, or null. keyName is the text after the last
    /// slash and gates the short-key tests. For "&lt;Keyboard&gt;/W", the path becomes
    /// "&lt;keyboard&gt;/w" and keyName is "w" (length 1), so the scan reaches "/w". The same gate
    /// keeps "&lt;keyboard&gt;/escape" from matching "/e", because its keyName has length 6.
    /// </summary>
    private Sprite GetSpriteForBinding(string bindingPath)
    {
        string path = bindingPath.ToLower();
        // If the path has no slash, LastIndexOf returns -1, and keyName becomes the whole path.
        string keyName = path.Substring(path.LastIndexOf('/') + 1);

        // ==================== KEYBOARD & MOUSE ====================
        if (currentControllerType == ControllerType.KeyboardMouse)
        {
            // Mouse
            if (path.Contains("<mouse>"))
            {
                if (path.Contains("leftbutton")) return mouseLeftSprite;
                if (path.Contains("rightbutton")) return mouseRightSprite;
                if (path.Contains("middlebutton")) return mouseMiddleSprite;
                if (path.Contains("scroll")) return mouseScrollSprite;
            }

            if (keyName.Length == 1)
            {
                // Letters
                if (path.Contains("/a")) return aKeySprite;
                if (path.Contains("/b")) return bKeySprite;
                if (path.Contains("/c")) return cKeySprite;
                if (path.Contains("/d")) return dKeySprite;
                if (path.Contains("/e")) return eKeySprite;
                if (path.Contains("/f")) return fKeySprite;
                if (path.Contains("/g")) return gKeySprite;
                if (path.Contains("/h")) return hKeySprite;
                if (path.Contains("/i")) return iKeySprite;
                if (path.Contains("/j")) return jKeySprite;
                if (path.Contains("/k")) return kKeySprite;
                if (path.Contains("/l")) return lKeySprite;
                if (path.Contains("/m")) return mKeySprite;
                if (path.Contains("/n")) return nKeySprite;
                if (path.Contains("/o")) return oKeySprite;
                if (path.Contains("/p")) return pKeySprite;
                if (path.Contains("/q")) return qKeySprite;
                if (path.Contains("/r")) return rKeySprite;
                if (path.Contains("/s")) return sKeySprite;
                if (path.Contains("/t")) return tKeySprite;
                if (path.Contains("/u")) return uKeySprite;
                if (path.Contains("/v")) return vKeySprite;
                if (path.Contains("/w")) return wKeySprite;
                if (path.Contains("/x")) return xKeySprite;
                if (path.Contains("/y")) return yKeySprite;
                if (path.Contains("/z")) return zKeySprite;

                // Numbers
                if (path.Contains("/0")) return key0Sprite;
                if (path.Contains("/1")) return key1Sprite;
                if (path.Contains("/2")) return key2Sprite;
                if (path.Contains("/3")) return key3Sprite;
                if (path.Contains("/4")) return key4Sprite;
                if (path.Contains("/5")) return key5Sprite;
                if (path.Contains("/6")) return key6Sprite;
                if (path.Contains("/7")) return key7Sprite;
                if (path.Contains("/8")) return key8Sprite;
                if (path.Contains("/9")) return key9Sprite;
            }

            // Function keys
            if (keyName.Length == 2)
            {
                if (path.Contains("/f1")) return f1KeySprite;
                if (path.Contains("/f2")) return f2KeySprite;
                if (path.Contains("/f3")) return f3KeySprite;
                if (path.Contains("/f4")) return f4KeySprite;
                if (path.Contains("/f5")) return f5KeySprite;
                if (path.Contains("/f6")) return f6KeySprite;
                if (path.Contains("/f7")) return f7KeySprite;
                if (path.Contains("/f8")) return f8KeySprite;
                if (path.Contains("/f9")) return f9KeySprite;
            }
            if (path.Contains("/f10")) return f10KeySprite;
            if (path.Contains("/f11")) return f11KeySprite;
            if (path.Contains("/f12")) return f12KeySprite;

            // Special keys
            if (path.Contains("/space")) return spaceKeySprite;
            if (path.Contains("/enter")) return enterKeySprite;
            if (path.Contains("/escape")) return escKeySprite;
            if (path.Contains("/backspace")) return backspaceKeySprite;
            if (path.Contains("/delete")) return deleteKeySprite;
            if (path.Contains("/tab")) return tabKeySprite;
            if (path.Contains("/capslock")) return capsLockKeySprite;

            // Modifiers
            if (path.Contains("/leftshift")) return leftShiftKeySprite;
            if (path.Contains("/rightshift")) return rightShiftKeySprite;
            if (path.Contains("/shift")) return shiftKeySprite;
            if (path.Contains("/leftctrl")) return leftCtrlKeySprite;
            if (path.Contains("/rightctrl")) return rightCtrlKeySprite;
            if (path.Contains("/ctrl")) return ctrlKeySprite;
            if (path.Contains("/leftalt")) return leftAltKeySprite;
            if (path.Contains("/rightalt")) return rightAltKeySprite;
            if (path.Contains("/alt")) return altKeySprite;

            // Arrow keys
            if (path.Contains("/uparrow")) return arrowUpKeySprite;
            if (path.Contains("/downarrow")) return arrowDownKeySprite;
            if (path.Contains("/leftarrow")) return arrowLeftKeySprite;
            if (path.Contains("/rightarrow")) return arrowRightKeySprite;

            // Numpad
            if (path.Contains("/numpad0")) return numpad0Sprite;
            if (path.Contains("/numpad1")) return numpad1Sprite;
            if (path.Contains("/numpad2")) return numpad2Sprite;
            if (path.Contains("/numpad3")) return numpad3Sprite;
            if (path.Contains("/numpad4")) return numpad4Sprite;
            if (path.Contains("/numpad5")) return numpad5Sprite;
            if (path.Contains("/numpad6")) return numpad6Sprite;
            if (path.Contains("/numpad7")) return numpad7Sprite;
            if (path.Contains("/numpad8")) return numpad8Sprite;
            if (path.Contains("/numpad9")) return numpad9Sprite;
            if (path.Contains("/numpadenter")) return numpadEnterSprite;
            if (path.Contains("/numpadplus")) return numpadPlusSprite;
            if (path.Contains("/numpadminus")) return numpadMinusSprite;
            if (path.Contains("/numpadmultiply")) return numpadMultiplySprite;
            if (path.Contains("/numpaddivide")) return numpadDivideSprite;
            if (path.Contains("/numpadperiod")) return numpadPeriodSprite;

            // Other keys
            if (path.Contains("/home")) return homeKeySprite;
            if (path.Contains("/end")) return endKeySprite;
            if (path.Contains("/pageup")) return pageUpKeySprite;
            if (path.Contains("/pagedown")) return pageDownKeySprite;
            if (path.Contains("/insert")) return insertKeySprite;
            if (path.Contains("/printscreen")) return printScreenKeySprite;
            if (path.Contains("/scrolllock")) return scrollLockKeySprite;
            if (path.Contains("/pause")) return pauseKeySprite;
            if (path.Contains("/semicolon")) return semicolonKeySprite;
            if (path.Contains("/quote")) return quoteKeySprite;
            if (path.Contains("/comma")) return commaKeySprite;
            if (path.Contains("/period")) return periodKeySprite;
            if (path.Contains("/slash")) return slashKeySprite;
            if (path.Contains("/backslash")) return backslashKeySprite;
            if (path.Contains("/leftbracket")) return leftBracketKeySprite;
            if (path.Contains("/rightbracket")) return rightBracketKeySprite;
            if (path.Contains("/minus")) return minusKeySprite;
            if (path.Contains("/equals")) return equalsKeySprite;
            if (path.Contains("/backquote")) return backquoteKeySprite;
        }

        // ==================== XBOX ====================
        else if (currentControllerType == ControllerType.Xbox)
        {
            // Gamepad tests ignore keyName and match anywhere in the path. This branch also
            // accepts paths that end in a bare letter such as "/a".
            if (path.Contains("buttonsouth") || path.EndsWith("/a")) return xboxASprite;
            if (path.Contains("buttoneast") || path.EndsWith("/b")) return xboxBSprite;
            if (path.Contains("buttonwest") || path.EndsWith("/x")) return xboxXSprite;
            if (path.Contains("buttonnorth") || path.EndsWith("/y")) return xboxYSprite;
            if (path.Contains("leftshoulder")) return xboxLBSprite;
            if (path.Contains("rightshoulder")) return xboxRBSprite;
            if (path.Contains("lefttrigger")) return xboxLTSprite;
            if (path.Contains("righttrigger")) return xboxRTSprite;
            if (path.Contains("dpad/up")) return xboxDpadUpSprite;
            if (path.Contains("dpad/down")) return xboxDpadDownSprite;
            if (path.Contains("dpad/left")) return xboxDpadLeftSprite;
            if (path.Contains("dpad/right")) return xboxDpadRightSprite;
            // Paths containing "press" are excluded here so that "<gamepad>/leftstickpress" falls
            // through to the press test two lines down, while "<gamepad>/leftstick/up" still maps
            // to the stick sprite.
            if (path.Contains("leftstick") && !path.Contains("press")) return xboxLeftStickSprite;
            if (path.Contains("rightstick") && !path.Contains("press")) return xboxRightStickSprite;
            if (path.Contains("leftstickpress")) return xboxLeftStickPressSprite;
            if (path.Contains("rightstickpress")) return xboxRightStickPressSprite;
            // "start" and "select" match as substrings anywhere in the lowercased path.
            if (path.Contains("start")) return xboxStartSprite;
            if (path.Contains("select")) return xboxSelectSprite;
        }

        // ==================== PLAYSTATION ====================
        else if (currentControllerType == ControllerType.PlayStation)
        {
            // Face buttons are mapped by position as in the Xbox branch, but without the
            // letter-suffix forms. The touchpad is tested last.
            if (path.Contains("buttonsouth")) return psCrossSprite;
            if (path.Contains("buttoneast")) return psCircleSprite;
            if (path.Contains("buttonwest")) return psSquareSprite;
            if (path.Contains("buttonnorth")) return psTriangleSprite;
            if (path.Contains("leftshoulder")) return psL1Sprite;
            if (path.Contains("rightshoulder")) return psR1Sprite;
            if (path.Contains("lefttrigger")) return psL2Sprite;
            if (path.Contains("righttrigger")) return psR2Sprite;
            if (path.Contains("dpad/up")) return psDpadUpSprite;
            if (path.Contains("dpad/down")) return psDpadDownSprite;
            if (path.Contains("dpad/left")) return psDpadLeftSprite;
            if (path.Contains("dpad/right")) return psDpadRightSprite;
            if (path.Contains("leftstick") && !path.Contains("press")) return psLeftStickSprite;
            if (path.Contains("rightstick") && !path.Contains("press")) return psRightStickSprite;
            if (path.Contains("leftstickpress")) return psL3Sprite;
            if (path.Contains("rightstickpress")) return psR3Sprite;
            if (path.Contains("start")) return psOptionsSprite;
            if (path.Contains("select")) return psShareSprite;
            if (path.Contains("touchpad")) return psTouchpadSprite;
        }

        // ==================== STEAM DECK ====================
        else if (currentControllerType == ControllerType.SteamDeck)
        {
            // A stick-press path such as "<gamepad>/leftstickpress" fails both stick tests because
            // of the "press" exclusion, matches nothing else here and yields null.
            if (path.Contains("buttonsouth")) return deckASprite;
            if (path.Contains("buttoneast")) return deckBSprite;
            if (path.Contains("buttonwest")) return deckXSprite;
            if (path.Contains("buttonnorth")) return deckYSprite;
            if (path.Contains("leftshoulder")) return deckL1Sprite;
            if (path.Contains("rightshoulder")) return deckR1Sprite;
            if (path.Contains("lefttrigger")) return deckL2Sprite;
            if (path.Contains("righttrigger")) return deckR2Sprite;
            if (path.Contains("dpad/up")) return deckDpadUpSprite;
            if (path.Contains("dpad/down")) return deckDpadDownSprite;
            if (path.Contains("dpad/left")) return deckDpadLeftSprite;
            if (path.Contains("dpad/right")) return deckDpadRightSprite;
            if (path.Contains("leftstick") && !path.Contains("press")) return deckLeftStickSprite;
            if (path.Contains("rightstick") && !path.Contains("press")) return deckRightStickSprite;
            if (path.Contains("start")) return deckMenuSprite;
            if (path.Contains("select")) return deckViewSprite;
        }

        // Reached for any family without a branch above, such as Switch, and for any path that no
        // test matched.
        return null;
    }

    /// <summary>
    /// Searches depth-first and pre-order. Each child is compared before its own subtree, and an
    /// earlier sibling's subtree is searched before later siblings, so the first match in hierarchy
    /// order wins. The parent itself is never compared.
    /// </summary>
    private Transform FindChildByName(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;

            Transform found = FindChildByName(child, name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Serializes only the overrides of the whole asset, not the full bindings, and writes them
    /// through SaveManager's settings file. LoadBindings reads the same field back.
    /// </summary>
    private void SaveBindings()
    {
        string rebinds = inputActions.SaveBindingOverridesAsJson();
        SaveManager.Settings.bindingsJson = rebinds;
        SaveManager.Instance.WriteSettingsToFile();
        Debug.Log("Bindings saved!");
    }

    /// <summary>
    /// A null or empty stored string leaves the asset's default bindings in place.
    /// </summary>
    private void LoadBindings()
    {
        string rebinds = SaveManager.Settings.bindingsJson;
        if (!string.IsNullOrEmpty(rebinds))
        {
            inputActions.LoadBindingOverridesFromJson(rebinds);
            Debug.Log("Bindings loaded!");
        }
    }

    /// <summary>
    /// Clears overrides in every map of the asset, not only "Player". It stores an empty string so
    /// the next LoadBindings applies nothing, then resolves indices again and rewires and redraws
    /// every row.
    /// </summary>
    public void ResetToDefaults()
    {
        foreach (var map in inputActions.actionMaps)
        {
            map.RemoveAllBindingOverrides();
        }

        SaveManager.Settings.bindingsJson = string.Empty;
        SaveManager.Instance.WriteSettingsToFile();
        FindAllBindingIndices();
        InitializeAllButtons();
        Debug.Log("Controls reset to defaults!");
    }

    private void OnDestroy()
    {
        // The null check covers the case where no rebind was ever started.
        rebindingOperation?.Dispose();
    }
}
