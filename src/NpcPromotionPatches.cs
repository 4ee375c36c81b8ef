/*
 * An in-game IMGUI overlay for changing a hero's level or sect, driven by static state. The
 * ShowHeroDetail postfix records the hero whose details were opened. OnGUI, which must be called
 * from a GUI pass elsewhere, then draws one of three stages: a main button, an action menu, or a
 * confirmation dialog. Confirming runs ExecuteAction, which edits the HeroData fields directly and
 * then clears the recorded hero, hiding the overlay until another hero is opened.
 */
using UnityEngine;
using HarmonyLib;
using Il2Cpp;

namespace CustomSectMod
{
    public class NpcPromotionPatches
    {
        /// <summary>
        /// The hero the overlay acts on. It is set by the postfix and cleared by ExecuteAction, by
        /// the menu's cancel button and by ClearCurrentHero.
        /// </summary>
        private static Il2Cpp.HeroData _currentHero = null;
        private static bool _showMenu = false;
        private static bool _showConfirmDialog = false;
        /// <summary>
        /// Holds "promote", "demote" or "expel". ExecuteAction and the confirm button's colour both
        /// switch on this exact text.
        /// </summary>
        private static string _confirmAction = "";
        private static string _confirmMessage = "";

        [HarmonyPatch(typeof(HeroDetailController), nameof(HeroDetailController.ShowHeroDetail))]
        [HarmonyPostfix]
        public static void HeroDetailController_ShowHeroDetail_Postfix(HeroDetailController __instance, Il2Cpp.HeroData targetHero)
        {
            if (targetHero == null) return;
            // The hero with heroID 0 never gets the overlay, matching the check in OnGUI.
            if (targetHero.heroID == 0) return;

            _currentHero = targetHero;
        }

        public static void OnGUI()
        {
            if (!Plugin.EnablePromotionFeature) return;

            if (_currentHero != null && _currentHero.heroID != 0)
            {
                // When _showConfirmDialog is set, the dialog wins whatever _showMenu holds.
                if (!_showMenu && !_showConfirmDialog)
                {
                    DrawMainButton();
                }
                else if (_showMenu && !_showConfirmDialog)
                {
                    DrawMenuWindow();
                }
                else if (_showConfirmDialog)
                {
                    DrawConfirmDialog();
                }
            }
        }

        private static void DrawMainButton()
        {
            var buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.fontSize = 14;
            buttonStyle.fontStyle = FontStyle.Bold;
            buttonStyle.normal.textColor = Color.white;

            float buttonWidth = 120f;
            float buttonHeight = 40f;
            float buttonX = 50f;
            float buttonY = 150f;

            // GUI.color tints every control drawn after it, so it is reset at the end; without the
            // reset, later IMGUI drawing would stay purple.
            GUI.color = new Color(0.6f, 0.2f, 0.8f, 1f);

            if (GUI.Button(new Rect(buttonX, buttonY, buttonWidth, buttonHeight), "门派操作", buttonStyle))
            {
                _showMenu = true;
            }

            GUI.color = Color.white;
        }

        private static void DrawMenuWindow()
        {
            float windowWidth = 350f;
            float windowHeight = 380f;
            // Centres the window each frame, e.g. a 1920-wide screen gives (1920 - 350) / 2 = 785.
            float windowX = (Screen.width - windowWidth) / 2;
            float windowY = (Screen.height - windowHeight) / 2;

            // Uses a different window ID from the confirm dialog so the two windows stay separate.
            GUI.Window(9876546, new Rect(windowX, windowY, windowWidth, windowHeight), (GUI.WindowFunction)new System.Action<int>(DrawMenuContent), "操作: " + _currentHero?.heroName);
        }

        private static void DrawMenuContent(int windowId)
        {
            GUILayout.Space(15);

            var infoStyle = new GUIStyle(GUI.skin.label);
            infoStyle.fontSize = 16;
            infoStyle.alignment = TextAnchor.MiddleCenter;
            infoStyle.fontStyle = FontStyle.Bold;

            GUILayout.Label("当前等级: " + GetLevelName(_currentHero.heroForceLv), infoStyle);
            // Only whether belongForceID is non-negative is shown, not the sect itself.
            GUILayout.Label("所属门派: " + (_currentHero.belongForceID >= 0 ? "有" : "无"), infoStyle);

            GUILayout.Space(20);

            var buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.fontSize = 16;
            buttonStyle.fontStyle = FontStyle.Bold;

            GUI.color = new Color(0.2f, 0.8f, 0.2f, 1f);
            buttonStyle.normal.textColor = Color.white;
            if (GUILayout.Button("晋升 (+1等级)", buttonStyle, GUILayout.Height(50)))
            {
                // Level 5 is the top, the last index in GetLevelName. At level 5 the click only
                // logs and the menu stays open.
                if (_currentHero.heroForceLv < 5)
                {
                    _confirmAction = "promote";
                    _confirmMessage = $"确定要将 {_currentHero.heroName} 从 {GetLevelName(_currentHero.heroForceLv)} 晋升为 {GetLevelName(_currentHero.heroForceLv + 1)} 吗？";
                    _showMenu = false;
                    _showConfirmDialog = true;
                }
                else
                {
                    Plugin.LOG.Msg("该NPC已经是最高等级（宗师），无法继续晋升");
                }
            }

            GUILayout.Space(15);

            GUI.color = new Color(1f, 0.6f, 0.2f, 1f);
            if (GUILayout.Button("贬黜 (-1等级)", buttonStyle, GUILayout.Height(50)))
            {
                if (_currentHero.heroForceLv > 0)
                {
                    _confirmAction = "demote";
                    _confirmMessage = $"确定要将 {_currentHero.heroName} 从 {GetLevelName(_currentHero.heroForceLv)} 贬黜为 {GetLevelName(_currentHero.heroForceLv - 1)} 吗？";
                    _showMenu = false;
                    _showConfirmDialog = true;
                }
                else
                {
                    Plugin.LOG.Msg("该NPC已经是最低等级（武者），无法继续贬黜");
                }
            }

            GUILayout.Space(15);

            GUI.color = new Color(0.9f, 0.2f, 0.2f, 1f);
            // Expel has no guard, so it is offered even to a hero already at belongForceID -1.
            if (GUILayout.Button("罢黜 (逐出门派)", buttonStyle, GUILayout.Height(50)))
            {
                _confirmAction = "expel";
                _confirmMessage = $"确定要将 {_currentHero.heroName} 罢黜出门派吗？\n（该NPC将变为江湖散人）";
                _showMenu = false;
                _showConfirmDialog = true;
            }

            GUI.color = Color.white;

            GUILayout.Space(20);

            var cancelStyle = new GUIStyle(GUI.skin.button);
            cancelStyle.fontSize = 16;
            cancelStyle.fontStyle = FontStyle.Bold;

            if (GUILayout.Button("取消", cancelStyle, GUILayout.Height(45)))
            {
                _showMenu = false;
                // Clearing the hero hides the overlay until ShowHeroDetail fires again.
                _currentHero = null;
            }

            // Called last so the buttons above take their clicks before the window treats the rest
            // as a drag area.
            GUI.DragWindow();
        }

        private static void DrawConfirmDialog()
        {
            float windowWidth = 400f;
            float windowHeight = 200f;
            float windowX = (Screen.width - windowWidth) / 2;
            float windowY = (Screen.height - windowHeight) / 2;

            GUI.Window(9876547, new Rect(windowX, windowY, windowWidth, windowHeight), (GUI.WindowFunction)new System.Action<int>(DrawConfirmWindow), "确认操作");
        }

        private static void DrawConfirmWindow(int windowId)
        {
            GUILayout.Space(20);

            var labelStyle = new GUIStyle(GUI.skin.label);
            labelStyle.fontSize = 14;
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.wordWrap = true;
            GUILayout.Label(_confirmMessage, labelStyle, GUILayout.Height(60));

            GUILayout.Space(20);

            GUILayout.BeginHorizontal();

            var buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.fontSize = 14;
            buttonStyle.fontStyle = FontStyle.Bold;

            if (_confirmAction == "expel")
            {
                GUI.color = new Color(0.9f, 0.2f, 0.2f, 1f);
            }
            else if (_confirmAction == "promote")
            {
                GUI.color = new Color(0.2f, 0.8f, 0.2f, 1f);
            }
            else
            {
                GUI.color = new Color(1f, 0.6f, 0.2f, 1f);
            }

            if (GUILayout.Button("确认", buttonStyle, GUILayout.Height(40)))
            {
                // ExecuteAction also clears _currentHero, so the whole overlay disappears after
                // confirming.
                ExecuteAction();
                _showConfirmDialog = false;
            }

            GUI.color = Color.white;

            if (GUILayout.Button("取消", GUILayout.Height(40)))
            {
                // _showMenu is already false here, so cancelling returns to the main button for
                // the same hero, not to the menu.
                _showConfirmDialog = false;
            }

            GUILayout.EndHorizontal();

            GUI.DragWindow();
        }

        private static void ExecuteAction()
        {
            if (_currentHero == null) return;

            string heroName = _currentHero.heroName;
            // Captured before the change so the log can show both the old and the new level.
            int oldLevel = _currentHero.heroForceLv;

            switch (_confirmAction)
            {
                case "promote":
                    // The bounds are checked again because the level may have changed between
                    // opening the dialog and confirming it.
                    if (_currentHero.heroForceLv < 5)
                    {
                        _currentHero.heroForceLv += 1;
                        Plugin.LOG.Msg($"[NPC晋升] {heroName} 从 {GetLevelName(oldLevel)} 晋升为 {GetLevelName(_currentHero.heroForceLv)}");
                    }
                    break;

                case "demote":
                    if (_currentHero.heroForceLv > 0)
                    {
                        _currentHero.heroForceLv -= 1;
                        Plugin.LOG.Msg($"[NPC贬黜] {heroName} 从 {GetLevelName(oldLevel)} 贬黜为 {GetLevelName(_currentHero.heroForceLv)}");
                    }
                    break;

                case "expel":
                    int oldSectID = _currentHero.belongForceID;
                    // -1 is the value the menu's "belongForceID >= 0" test reads as having no
                    // sect. The leader flag is dropped along with it.
                    _currentHero.belongForceID = -1;
                    _currentHero.isLeader = false;
                    Plugin.LOG.Msg($"[NPC罢黜] {heroName} 已被罢黜出门派（原门派ID: {oldSectID}）");
                    break;
            }

            // Runs for every action, including an unrecognised one, ending the overlay session.
            _currentHero = null;
        }

        private static string GetLevelName(int level)
        {
            // The level is used directly as the index, e.g. level 3 gives the fourth name.
            // Anything outside 0–5 falls back to the final string.
            string[] names = { "武者", "游侠", "豪杰", "大侠", "名家", "宗师" };
            if (level >= 0 && level < names.Length)
            {
                return names[level];
            }
            return "未知";
        }

        /// <summary>
        /// Resets the hero and both stage flags. _confirmAction and _confirmMessage are left alone
        /// because they are always rewritten before the dialog opens.
        /// </summary>
        public static void ClearCurrentHero()
        {
            _currentHero = null;
            _showMenu = false;
            _showConfirmDialog = false;
        }
    }
}
