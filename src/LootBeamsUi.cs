/*
 * Builds and runs an in-game settings window as a screen-space overlay canvas, made in code with
 * uGUI and TextMeshPro. SetVisible builds the canvas on first use through EnsureBuilt, then
 * refreshes every control from the filter and sound settings before showing it. Tick must be
 * called every frame while the window is open, because it handles dragging the window by its
 * header and keeps the sound status text current. Two pages, categories and drop sound, share one
 * panel and are switched by SetTab, which also refreshes all controls. Each click writes to
 * BeamFilter, DropSoundModes or CustomDropSound and then calls a refresh method, so the controls
 * re-read settings instead of keeping their own copy.
 */
using System;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SpiritValeLootBeams
{
    // ─── In-game window (spawned as a DontDestroyOnLoad Canvas on first F5 use). ───
    internal static class LootBeamsUi
    {
        /// <summary>
        /// Pairs one category toggle button with the item type it controls, so RefreshToggles can
        /// repaint each button from the filter.
        /// </summary>
        private readonly struct CategoryRow
        {
            public readonly ItemType Type;
            public readonly string Label;
            public readonly Image ToggleImg;
            public readonly TextMeshProUGUI ToggleTxt;
            public CategoryRow(ItemType type, string label, Image toggleImg, TextMeshProUGUI toggleTxt)
            {
                Type = type; Label = label; ToggleImg = toggleImg; ToggleTxt = toggleTxt;
            }
        }

        /// <summary>
        /// Seven slots, filled by index from the cats array in BuildCategoriesPage. A longer cats
        /// list would throw at Rows[i], and a shorter one leaves default entries whose null
        /// ToggleImg makes RefreshToggles skip them.
        /// </summary>
        private static readonly CategoryRow[] Rows = new CategoryRow[7];
        /// <summary>
        /// Content size in canvas units. The border box adds 6 to each axis, giving a 3-unit frame
        /// on every side, and ClampWindowPos uses the same sizes.
        /// </summary>
        private const float WindowW = 380f;
        private const float WindowH = 540f;
        private static GameObject _canvasRoot;
        private static GameObject _panel;
        private static Canvas _canvas;
        private static RectTransform _windowRt;
        private static RectTransform _canvasRt;
        private static RectTransform _dragHandleRt;
        private static bool _dragging;
        /// <summary>
        /// Mouse position in screen pixels from the previous drag step. Each step moves the window
        /// by the difference from this value.
        /// </summary>
        private static Vector3 _dragLastScreen;
        private static bool _visible;
        /// <summary>
        /// Set only when Build finished without an exception and left a canvas root behind.
        /// </summary>
        private static bool _built;
        /// <summary>
        /// Keeps its value across rebuilds, because Build reapplies it through SetTab(_tab).
        /// </summary>
        private static int _tab; // 0 = Categories, 1 = Drop sound

        private static GameObject _pageCats;
        private static GameObject _pageSound;
        private static Image _tabCatsImg;
        private static Image _tabSoundImg;
        private static Image _modeDefaultImg;
        private static Image _modeCustomImg;
        private static Image _modeMuteImg;
        private static TextMeshProUGUI _soundStatus;
        private static TextMeshProUGUI _volumeLabel;
        private static Slider _volumeSlider;
        /// <summary>
        /// Both this button and the volume row are shown only in Custom mode; see RefreshSoundUi.
        /// </summary>
        private static GameObject _previewBtn;
        private static GameObject _volumeRow;

        /// <summary>
        /// Good marks an enabled or selected choice, Danger marks off or mute, and TabOn/TabOff
        /// mark the active and inactive page tabs.
        /// </summary>
        private static readonly Color PanelBg = new Color(0.11f, 0.13f, 0.16f, 0.97f);
        private static readonly Color Border = new Color(0.32f, 0.38f, 0.46f, 1f);
        private static readonly Color Cream = new Color(0.88f, 0.91f, 0.95f, 1f);
        private static readonly Color Muted = new Color(0.55f, 0.62f, 0.70f, 1f);
        private static readonly Color Accent = new Color(0.45f, 0.65f, 0.82f, 1f);
        private static readonly Color ButtonBg = new Color(0.20f, 0.24f, 0.30f, 1f);
        private static readonly Color ButtonHi = new Color(0.28f, 0.34f, 0.42f, 1f);
        private static readonly Color Good = new Color(0.28f, 0.48f, 0.40f, 1f);
        private static readonly Color Danger = new Color(0.48f, 0.26f, 0.28f, 1f);
        private static readonly Color TabOn = new Color(0.30f, 0.42f, 0.55f, 1f);
        private static readonly Color TabOff = new Color(0.18f, 0.21f, 0.26f, 1f);

        public static bool Visible => _visible;

        public static void Toggle() => SetVisible(!_visible);

        /// <summary>
        /// _visible is set before building because Build finishes with
        /// _canvasRoot.SetActive(_visible), so a fresh canvas starts in the requested state.
        /// </summary>
        public static void SetVisible(bool visible)
        {
            _visible = visible;
            if (visible)
            {
                EnsureBuilt();
                // A failed build has already been logged, so nothing is refreshed or shown here.
                if (!_built) return;
                // Refreshing before activation means the first frame shown already matches the
                // current settings.
                RefreshAllUi();
            }
            if (_canvasRoot != null)
                _canvasRoot.SetActive(visible);
        }

        /// <summary>
        /// The drag start is detected with GetMouseButtonDown, which is true only on the frame the
        /// button goes down. A missed frame can therefore miss a drag.
        /// </summary>
        public static void Tick()
        {
            if (!_visible || !_built) return;
            TickWindowDrag();
            // The status text is polled only while the sound page is shown. Exceptions are
            // swallowed so a failing getter cannot break the per-frame loop.
            if (_tab == 1 && _soundStatus != null)
            {
                try { _soundStatus.text = CustomDropSound.StatusText; }
                catch { }
            }
        }

        private static void EnsureBuilt()
        {
            // A destroyed canvas compares equal to null in Unity, so the window is rebuilt if its
            // root was destroyed elsewhere, even when _built is still true.
            if (_built && _canvasRoot != null) return;
            try
            {
                Build();
                _built = _canvasRoot != null;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning("LootBeams UI build failed: " + e.Message);
                _built = false;
            }
        }

        private static void Build()
        {
            // Destroys any root left from an earlier attempt, so at most one window canvas exists.
            if (_canvasRoot != null)
            {
                UnityEngine.Object.Destroy(_canvasRoot);
                _canvasRoot = null;
            }
            _canvasRoot = new GameObject("SVLB_LootBeams");
            // The canvas survives scene loads, and HideAndDontSave keeps it out of the hierarchy
            // view and out of saved scenes.
            UnityEngine.Object.DontDestroyOnLoad(_canvasRoot);
            _canvasRoot.hideFlags = HideFlags.HideAndDontSave;
            _canvas = _canvasRoot.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _canvas.sortingOrder = 5200;
            // Adding a Canvas turns the object's Transform into a RectTransform, which is why this
            // lookup finds one.
            _canvasRt = _canvasRoot.GetComponent<RectTransform>();
            var scaler = _canvasRoot.AddComponent<CanvasScaler>();
            // Layout units follow a 1920×1080 reference, with width and height weighted equally.
            // ClampWindowPos's ±960 and ±540 bounds are written against this reference.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            // Without a raycaster the buttons and the slider would receive no clicks.
            _canvasRoot.AddComponent<GraphicRaycaster>();

            // The border box is the element that moves when dragged. The panel is its child, so
            // both move together.
            var border = Box(_canvasRoot.transform, "Border", WindowW + 6f, WindowH + 6f, 0.5f, 0.5f, 0, 0, Border);
            _windowRt = border.GetComponent<RectTransform>();
            LoadWindowPosition();
            _panel = Box(border.transform, "Panel", WindowW, WindowH, 0.5f, 0.5f, 0, 0, PanelBg);

            // All children anchor at the panel centre. y is the centre of the next row measured
            // from there, starting at 540/2 − 28 = 242. left = −innerW/2 is a left edge: Btn takes
            // left-edge x, while Label takes centre x.
            const float innerW = 340f;
            const float row = 32f;
            float y = WindowH / 2f - 28f;
            const float left = -170f;

            const float headerH = 36f;
            var header = Box(_panel.transform, "DragHandle", innerW, headerH, 0.5f, 0.5f, 0, y, new Color(0.14f, 0.17f, 0.21f, 1f));
            _dragHandleRt = header.GetComponent<RectTransform>();
            Label(header.transform, "Title", "Loot Beams", 18f, Cream, 0, 4f, innerW, 22f, TextAlignmentOptions.Center);
            Label(header.transform, "DragHint", "drag here to move", 11f, Muted, 0, -12f, innerW, 16f, TextAlignmentOptions.Center);
            // Skips the header plus a 10-unit gap: 242 − 46 = 196.
            y -= headerH + 10f;

            // Two tabs with an 8-unit gap fill the inner width: half = (340 − 8)/2 = 166, so the
            // second tab starts at −170 + 174 = 4 and ends at 170.
            float half = (innerW - 8f) * 0.5f;
            _tabCatsImg = Btn(_panel.transform, "TabCats", "Categories", left, y, half, row, () => SetTab(0), TabOn);
            _tabSoundImg = Btn(_panel.transform, "TabSound", "Drop Sound", left + half + 8f, y, half, row, () => SetTab(1), TabOff);
            y -= row + 10f;

            // Both pages stretch over the whole panel, so their centre-anchored children share the
            // panel's coordinates and both start from the same y.
            _pageCats = new GameObject("PageCats");
            _pageCats.transform.SetParent(_panel.transform, false);
            var catsRt = _pageCats.AddComponent<RectTransform>();
            catsRt.anchorMin = Vector2.zero;
            catsRt.anchorMax = Vector2.one;
            catsRt.offsetMin = Vector2.zero;
            catsRt.offsetMax = Vector2.zero;

            _pageSound = new GameObject("PageSound");
            _pageSound.transform.SetParent(_panel.transform, false);
            var soundRt = _pageSound.AddComponent<RectTransform>();
            soundRt.anchorMin = Vector2.zero;
            soundRt.anchorMax = Vector2.one;
            soundRt.offsetMin = Vector2.zero;
            soundRt.offsetMax = Vector2.zero;

            // Both pages are built up front; SetTab just hides the one that is not selected.
            BuildCategoriesPage(_pageCats.transform, left, innerW, y, row);
            BuildSoundPage(_pageSound.transform, left, innerW, y, row);

            SetTab(_tab);
            _canvasRoot.SetActive(_visible);
        }

        private static void BuildCategoriesPage(Transform parent, float left, float fullW, float y, float row)
        {
            Label(parent, "Hint", "Toggle which ground drops show a rarity beam", 12f, Muted, 0, y, fullW, 18f, TextAlignmentOptions.Center);
            y -= 28f;

            // The order here sets each row's index in Rows and the index captured by its toggle
            // button.
            var cats = new (ItemType Type, string Name)[]
            {
                (ItemType.Equipment, "Equipment"),
                (ItemType.Artifact, "Artifacts"),
                (ItemType.Card, "Cards"),
                (ItemType.Gem, "Gems"),
                (ItemType.Junk, "Junk / Materials"),
                (ItemType.Consumable, "Consumables"),
                (ItemType.Cosmetic, "Cosmetics"),
            };
            for (int i = 0; i < cats.Length; i++)
            {
                var cat = cats[i];
                // With fullW 340, nameW is 240. The label is centred at −170 + 120 = −50, spanning
                // −170 to 70, and the 88-wide toggle starts at 82 and ends at 170.
                float nameW = fullW - 100f;
                Label(parent, "Cat_" + cat.Type, cat.Name, 14f, Cream, left + nameW * 0.5f, y, nameW, row - 4f, TextAlignmentOptions.MidlineLeft);

                // A per-iteration copy is needed because a for-loop variable is shared by all
                // closures. Every button would otherwise see the final value 7, which OnToggleRow
                // rejects.
                int captured = i;
                var togImg = Btn(parent, "Toggle_" + cat.Type, "ON", left + fullW - 88f, y - 2f, 88f, row - 4f,
                    () => OnToggleRow(captured), Good);
                // Btn creates exactly one text child, so this finds that button's own label.
                var togTxt = togImg.GetComponentInChildren<TextMeshProUGUI>();
                Rows[i] = new CategoryRow(cat.Type, cat.Name, togImg, togTxt);
                y -= row + 6f;
            }

            y -= 8f;
            float half = (fullW - 8f) * 0.5f;
            // Each bulk button changes every category and then repaints all toggles, since the
            // filter change does not update the UI by itself.
            Btn(parent, "AllOn", "All ON", left, y, half, row, () => { BeamFilter.SetAll(true); RefreshToggles(); }, Good);
            Btn(parent, "AllOff", "All OFF", left + half + 8f, y, half, row, () => { BeamFilter.SetAll(false); RefreshToggles(); }, Danger);
            y -= row + 14f;
            // Close only hides the canvas. It is kept and shown again on the next
            // SetVisible(true).
            Btn(parent, "Close", "Close", left + fullW - 100f, y, 100f, row, () => SetVisible(false));
            Label(parent, "Footer", "F5 close · icons always stay visible", 11f, Muted, 0, y - 28f, fullW, 16f, TextAlignmentOptions.Center);
        }

        private static void BuildSoundPage(Transform parent, float left, float fullW, float y, float row)
        {
            Label(parent, "Hint", "Item drop sound effect", 12f, Muted, 0, y, fullW, 18f, TextAlignmentOptions.Center);
            y -= 36f;
            // Each mode button stores its mode and then calls RefreshSoundUi. That call highlights
            // the active mode and shows or hides the controls used only in Custom mode.
            _modeDefaultImg = Btn(parent, "ModeDefault", "A. Game default", left, y, fullW, row, () => { DropSoundModes.Set(DropSoundMode.Default); RefreshSoundUi(); }, ButtonBg);
            y -= row + 8f;
            _modeCustomImg = Btn(parent, "ModeCustom", "B. Custom file", left, y, fullW, row, () => { DropSoundModes.Set(DropSoundMode.Custom); RefreshSoundUi(); }, ButtonBg);
            y -= row + 8f;
            _modeMuteImg = Btn(parent, "ModeMute", "C. Mute all drops", left, y, fullW, row, () => { DropSoundModes.Set(DropSoundMode.MuteAll); RefreshSoundUi(); }, ButtonBg);
            y -= row + 18f;
            Btn(parent, "ChooseFile", "Choose MP3 / WAV…", left, y, fullW, row, OnChooseFile, Accent);
            y -= row + 16f;
            _volumeLabel = Label(parent, "VolLabel", "Volume 100%", 13f, Cream, 0, y, fullW, 20f, TextAlignmentOptions.Center);
            y -= 26f;
            // The whole row object is kept so the slider can be hidden as one unit.
            _volumeRow = BuildVolumeSlider(parent, left, fullW, y);
            y -= 36f;
            _previewBtn = Btn(parent, "Preview", "Preview sound", left, y, fullW, row, OnPreview, Accent).gameObject;
            y -= row + 12f;
            _soundStatus = Label(parent, "Status", CustomDropSound.StatusText, 13f, Cream, 0, y, fullW, 40f, TextAlignmentOptions.Center);
            // Overrides Label's no-wrap default so a long status message can span lines in the
            // 40-unit-high box.
            _soundStatus.enableWordWrapping = true;
            y -= 56f;
            Label(parent, "Note", "MP3 is converted to WAV on import (ffmpeg).", 11f, Muted, 0, y, fullW, 32f, TextAlignmentOptions.Center);
            y -= 48f;
            Btn(parent, "CloseSound", "Close", left + fullW - 100f, y, 100f, row, () => SetVisible(false));
        }

        /// <summary>
        /// Assembles a Slider by hand: a Track holding a Fill Area with its Fill and a Handle Slide
        /// Area with its Handle. The slider resizes the fill and moves the handle to match its
        /// value.
        /// </summary>
        private static GameObject BuildVolumeSlider(Transform parent, float left, float fullW, float y)
        {
            var row = new GameObject("VolumeRow");
            row.transform.SetParent(parent, false);
            var rowRt = row.AddComponent<RectTransform>();
            rowRt.sizeDelta = new Vector2(fullW, 28f);
            rowRt.anchorMin = new Vector2(0.5f, 0.5f);
            rowRt.anchorMax = new Vector2(0.5f, 0.5f);
            rowRt.anchoredPosition = new Vector2(0, y);

            var track = Box(row.transform, "Track", fullW, 10f, 0.5f, 0.5f, 0, 0, new Color(0.16f, 0.19f, 0.24f, 1f));
            var trackRt = track.GetComponent<RectTransform>();
            trackRt.anchorMin = new Vector2(0f, 0.5f);
            trackRt.anchorMax = new Vector2(1f, 0.5f);
            trackRt.offsetMin = new Vector2(0, -5f);
            trackRt.offsetMax = new Vector2(0, 5f);
            trackRt.anchoredPosition = Vector2.zero;

            var fillArea = new GameObject("Fill Area");
            fillArea.transform.SetParent(track.transform, false);
            var fillAreaRt = fillArea.AddComponent<RectTransform>();
            fillAreaRt.anchorMin = Vector2.zero;
            fillAreaRt.anchorMax = Vector2.one;
            fillAreaRt.offsetMin = Vector2.zero;
            fillAreaRt.offsetMax = Vector2.zero;
            var fill = Box(fillArea.transform, "Fill", 10f, 10f, 0f, 0.5f, 0, 0, Accent);
            var fillRt = fill.GetComponent<RectTransform>();
            fillRt.anchorMin = new Vector2(0f, 0f);
            fillRt.anchorMax = new Vector2(1f, 1f);
            fillRt.offsetMin = Vector2.zero;
            fillRt.offsetMax = Vector2.zero;
            fillRt.anchoredPosition = Vector2.zero;

            var handleArea = new GameObject("Handle Slide Area");
            handleArea.transform.SetParent(track.transform, false);
            var handleAreaRt = handleArea.AddComponent<RectTransform>();
            handleAreaRt.anchorMin = Vector2.zero;
            handleAreaRt.anchorMax = Vector2.one;
            // The 8-unit inset on each side keeps the 18-wide handle mostly inside the track at
            // both ends.
            handleAreaRt.offsetMin = new Vector2(8f, 0f);
            handleAreaRt.offsetMax = new Vector2(-8f, 0f);

            var handle = Box(handleArea.transform, "Handle", 18f, 18f, 0.5f, 0.5f, 0, 0, Cream);
            var handleRt = handle.GetComponent<RectTransform>();
            handleRt.sizeDelta = new Vector2(18f, 18f);

            _volumeSlider = track.AddComponent<Slider>();
            _volumeSlider.targetGraphic = handle.GetComponent<Image>();
            _volumeSlider.fillRect = fillRt;
            _volumeSlider.handleRect = handleRt;
            _volumeSlider.direction = Slider.Direction.LeftToRight;
            _volumeSlider.minValue = 0f;
            // Whole numbers from 0 to 500, so the volume can be set up to five times 100%.
            _volumeSlider.maxValue = 500f;
            _volumeSlider.wholeNumbers = true;
            // Set before the listener is attached, so this first assignment does not call
            // OnVolumeChanged.
            _volumeSlider.value = CustomDropSound.VolumePercent;
            // Under IL2CPP a managed method must be converted to an interop UnityAction. The
            // Action<float> cast selects the method group for that conversion.
            _volumeSlider.onValueChanged.AddListener(
                DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction<float>>((Action<float>)OnVolumeChanged));

            return row;
        }

        private static void OnVolumeChanged(float value)
        {
            // The stored value is read back for the label rather than the raw slider argument, so
            // the text shows whatever CustomDropSound holds.
            CustomDropSound.VolumePercent = Mathf.RoundToInt(value);
            CustomDropSound.NotifyVolumeChanged();
            if (_volumeLabel != null)
                _volumeLabel.text = "Volume " + CustomDropSound.VolumePercent + "%";
            if (_soundStatus != null)
                _soundStatus.text = CustomDropSound.StatusText;
        }

        private static void OnChooseFile()
        {
            try
            {
                // A null or empty path ends the handler without importing anything. Exceptions are
                // logged instead of being left to propagate out of the button callback.
                string path = NativeFileDialog.OpenAudioFile();
                if (string.IsNullOrEmpty(path)) return;
                CustomDropSound.ImportUserFile(path);
                RefreshSoundUi();
            }
            catch (Exception e) { Plugin.Logger.LogWarning("Choose file: " + e.Message); }
        }

        private static void OnPreview()
        {
            try
            {
                // The UI is refreshed after preview so the status line shows the result.
                CustomDropSound.Preview();
                RefreshSoundUi();
            }
            catch (Exception e) { Plugin.Logger.LogWarning("Preview: " + e.Message); }
        }

        /// <summary>
        /// A tab value other than 0 or 1 hides both pages and marks both tabs off.
        /// </summary>
        private static void SetTab(int tab)
        {
            _tab = tab;
            if (_pageCats != null) _pageCats.SetActive(tab == 0);
            if (_pageSound != null) _pageSound.SetActive(tab == 1);
            if (_tabCatsImg != null) _tabCatsImg.color = tab == 0 ? TabOn : TabOff;
            if (_tabSoundImg != null) _tabSoundImg.color = tab == 1 ? TabOn : TabOff;
            RefreshAllUi();
        }

        private static void OnToggleRow(int index)
        {
            // Rejects indexes outside Rows. The toggle reads the category's current state and
            // stores the opposite.
            if (index < 0 || index >= Rows.Length) return;
            var row = Rows[index];
            bool next = !BeamFilter.GetCategory(row.Type);
            BeamFilter.SetCategory(row.Type, next);
            RefreshToggles();
        }

        private static void RefreshAllUi()
        {
            RefreshToggles();
            RefreshSoundUi();
        }

        private static void RefreshToggles()
        {
            for (int i = 0; i < Rows.Length; i++)
            {
                var row = Rows[i];
                // Skips slots that have no button yet, such as when a build stopped partway.
                if (row.ToggleImg == null) continue;
                bool on = BeamFilter.GetCategory(row.Type);
                row.ToggleImg.color = on ? Good : Danger;
                if (row.ToggleTxt != null)
                    row.ToggleTxt.text = on ? "ON" : "OFF";
            }
        }

        private static void RefreshSoundUi()
        {
            var mode = DropSoundModes.Current;
            if (_modeDefaultImg != null) _modeDefaultImg.color = mode == DropSoundMode.Default ? Good : ButtonBg;
            if (_modeCustomImg != null) _modeCustomImg.color = mode == DropSoundMode.Custom ? Good : ButtonBg;
            // Mute uses the Danger colour when active, while the other two modes use Good.
            if (_modeMuteImg != null) _modeMuteImg.color = mode == DropSoundMode.MuteAll ? Danger : ButtonBg;
            if (_soundStatus != null) _soundStatus.text = CustomDropSound.StatusText;

            int vol = CustomDropSound.VolumePercent;
            if (_volumeLabel != null) _volumeLabel.text = "Volume " + vol + "%";
            // The slider is pushed only when it is more than half a unit off.
            // SetValueWithoutNotify stops the push from firing OnVolumeChanged and writing the
            // value back.
            if (_volumeSlider != null && Mathf.Abs(_volumeSlider.value - vol) > 0.5f)
                _volumeSlider.SetValueWithoutNotify(vol);

            // The volume and preview controls are shown only in Custom mode.
            bool custom = mode == DropSoundMode.Custom;
            if (_volumeRow != null) _volumeRow.SetActive(custom);
            if (_volumeLabel != null) _volumeLabel.gameObject.SetActive(custom);
            if (_previewBtn != null) _previewBtn.SetActive(custom);
        }

        // ─── Window position (saved to config; drag uses world corners — never mutates anchors) ───

        private static void LoadWindowPosition()
        {
            // Falls back to (420, 40) when the config entries are null or reading them throws. The
            // value is clamped, so a saved off-screen position comes back into range.
            if (_windowRt == null) return;
            float x = 420f;
            float y = 40f;
            try
            {
                if (Plugin.CfgWindowPosX != null) x = Plugin.CfgWindowPosX.Value;
                if (Plugin.CfgWindowPosY != null) y = Plugin.CfgWindowPosY.Value;
            }
            catch { }
            _windowRt.anchoredPosition = ClampWindowPos(new Vector2(x, y));
        }

        /// <summary>
        /// Called when a drag ends, so the config is written once per drag rather than on every
        /// frame of movement.
        /// </summary>
        private static void SaveWindowPosition()
        {
            if (_windowRt == null) return;
            Vector2 p = _windowRt.anchoredPosition;
            try
            {
                if (Plugin.CfgWindowPosX != null) Plugin.CfgWindowPosX.Value = p.x;
                if (Plugin.CfgWindowPosY != null) Plugin.CfgWindowPosY.Value = p.y;
            }
            catch { }
        }

        /// <summary>
        /// Reads the mouse directly instead of using EventSystem drag events. A drag starts only on
        /// a press over the header and ends on the first frame the left button is up.
        /// </summary>
        private static void TickWindowDrag()
        {
            if (_windowRt == null || _dragHandleRt == null) return;
            Vector3 screen = Input.mousePosition;

            if (!_dragging && Input.GetMouseButtonDown(0) && IsOverDragHandle(screen))
            {
                _dragging = true;
                _dragLastScreen = screen;
            }

            if (!_dragging) return;
            if (!Input.GetMouseButton(0))
            {
                _dragging = false;
                SaveWindowPosition();
                return;
            }

            Vector3 delta = screen - _dragLastScreen;
            // Ignores movements under 0.1 pixel (squared 0.01), which also keeps _dragLastScreen
            // unchanged.
            if (delta.sqrMagnitude < 0.01f) return;

            _dragLastScreen = screen;
            // Screen pixels are divided by the canvas scale factor to get canvas units. For
            // example, at scale 2 a 100-pixel mouse move shifts the window 50 units. Mathf.Max
            // prevents division by zero.
            Vector2 next = _windowRt.anchoredPosition + new Vector2(delta.x, delta.y) / Mathf.Max(0.01f, _canvas.scaleFactor);
            _windowRt.anchoredPosition = ClampWindowPos(next);
        }

        /// <summary>
        /// On a ScreenSpaceOverlay canvas, world corners are screen pixel coordinates, so the mouse
        /// position is compared with the rectangle from corner 0 (bottom-left) to corner 2
        /// (top-right).
        /// </summary>
        private static bool IsOverDragHandle(Vector3 screen)
        {
            if (_dragHandleRt == null) return false;
            var corners = new Vector3[4];
            _dragHandleRt.GetWorldCorners(corners);
            float minX = Mathf.Min(corners[0].x, corners[2].x);
            float maxX = Mathf.Max(corners[0].x, corners[2].x);
            float minY = Mathf.Min(corners[0].y, corners[2].y);
            float maxY = Mathf.Max(corners[0].y, corners[2].y);
            return screen.x >= minX && screen.x <= maxX && screen.y >= minY && screen.y <= maxY;
        }

        /// <summary>
        /// Keeps the window centre inside the reference area, shrunk by 30% of the window's
        /// half-size. With halfW 193 and halfH 273, x stays within ±902.1 and y within ±458.1, so
        /// part of the window can go off-screen but some of it stays visible.
        /// </summary>
        private static Vector2 ClampWindowPos(Vector2 pos)
        {
            float halfPanelW = (WindowW + 6f) * 0.5f;
            float halfPanelH = (WindowH + 6f) * 0.5f;
            pos.x = Mathf.Clamp(pos.x, -960f + halfPanelW * 0.3f, 960f - halfPanelW * 0.3f);
            pos.y = Mathf.Clamp(pos.y, -540f + halfPanelH * 0.3f, 540f - halfPanelH * 0.3f);
            return pos;
        }

        // ─── uGUI helpers ───

        private static GameObject Box(Transform parent, string name, float w, float h, float ax, float ay, float x, float y, Color color)
        {
            // Makes a fixed-size image anchored at (ax, ay) of its parent, with a centred pivot,
            // so (x, y) is the offset of the box centre from that anchor.
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            var rt = obj.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.anchorMin = new Vector2(ax, ay);
            rt.anchorMax = new Vector2(ax, ay);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, y);
            var img = obj.AddComponent<Image>();
            img.color = color;
            return obj;
        }

        /// <summary>
        /// Makes a centre-anchored text label with x as its centre. Text does not wrap and ends in
        /// an ellipsis, and raycastTarget is off so labels never catch clicks meant for controls
        /// beneath them.
        /// </summary>
        private static TextMeshProUGUI Label(Transform parent, string name, string text, float size, Color color, float x, float y, float w, float h, TextAlignmentOptions align)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            var rt = obj.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, y);
            var tmp = obj.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.alignment = align;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            tmp.raycastTarget = false;
            TryFont(tmp);
            return tmp;
        }

        /// <summary>
        /// Takes x as the left edge and y as the centre, converting x to the centre with w/2.
        /// Returns the background Image so callers can recolour it, and uses ButtonBg when no
        /// colour is given.
        /// </summary>
        private static Image Btn(Transform parent, string name, string label, float x, float y, float w, float h, Action onClick, Color? bg = null)
        {
            var obj = new GameObject(name);
            obj.transform.SetParent(parent, false);
            var rt = obj.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x + w / 2f, y);
            var img = obj.AddComponent<Image>();
            img.color = bg ?? ButtonBg;
            var btn = obj.AddComponent<Button>();
            btn.targetGraphic = img;
            var colors = btn.colors;
            colors.highlightedColor = ButtonHi;
            colors.pressedColor = Accent;
            btn.colors = colors;
            btn.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction>(onClick));

            var child = new GameObject("L");
            child.transform.SetParent(obj.transform, false);
            var crt = child.AddComponent<RectTransform>();
            crt.anchorMin = Vector2.zero; crt.anchorMax = Vector2.one; crt.offsetMin = Vector2.zero; crt.offsetMax = Vector2.zero;
            var tmp = child.AddComponent<TextMeshProUGUI>();
            tmp.text = label;
            // For the rows used here (h 28 to 32), h·0.45 + 4 is above 14, so the cap gives 14.
            // Only heights under about 22 get smaller text.
            tmp.fontSize = Mathf.Min(14, h * 0.45f + 4);
            tmp.color = Cream;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.raycastTarget = false;
            TryFont(tmp);
            return img;
        }

        /// <summary>
        /// Applies TMP's default font asset when one exists. Errors are ignored, leaving the
        /// component's own font in place.
        /// </summary>
        private static void TryFont(TextMeshProUGUI tmp)
        {
            try { if (TMP_Settings.defaultFontAsset != null) tmp.font = TMP_Settings.defaultFontAsset; } catch { }
        }
    }
}
