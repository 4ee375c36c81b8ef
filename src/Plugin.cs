/*
 * Adds an F8 window in which the player can take over one of the game's sects (forces), rename any
 * sect together with its territory, and switch NPC-wide flags, all by editing live world data
 * reached through GameController.Instance.worldData. OnInitializeMelon registers a preference and
 * Harmony patches, OnUpdate flips the window flag, and OnGUI draws the window each frame and
 * passes layout to one of three tab methods, whose buttons call the action methods. Those actions
 * share the selected sect index, the typed name and the style choice. They also share the static
 * PlayerSectID and PlayerAreaID, where a PlayerSectID below zero means the player leads no sect
 * and decides which tab layout appears.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using System;
using System.Reflection;
using Il2Cpp;

[assembly: MelonInfo(typeof(CustomSectMod.Plugin), "CustomSectMod", "1.0.0", "ModMaker", null)]
[assembly: MelonGame(null, null)]

namespace CustomSectMod
{
    /// <summary>
    /// IMGUI redraws every frame, so the selection, typed name, toggles and scroll positions must
    /// be kept in fields here rather than in locals.
    /// </summary>
    public class Plugin : MelonMod
    {
        /// <summary>
        /// Logger used by every method here; success and failure messages for the player's actions
        /// go to this log, not to the screen.
        /// </summary>
        public static readonly MelonLogger.Instance LOG = Melon<Plugin>.Logger;

        // 联动Mod变量
        public static int PlayerSectID = -1;
        /// <summary>
        /// Area that EnterOwnSect moves the player to. Occupation sets it from the sect's main area
        /// and abandoning resets it to 0; a value of 0 or below makes EnterOwnSect fall back to the
        /// sect's mainAreaID.
        /// </summary>
        public static int PlayerAreaID = 0;
        /// <summary>
        /// Static mirrors of the instance toggles further down. DrawNPCFunctionTab writes both
        /// copies together, ApplyNPCAttributeChanges reads only these static ones, and being public
        /// static lets other classes read them.
        /// </summary>
        public static bool AllNPCRecruitable = false;
        public static bool AllNPCKillable = false;
        public static bool AllNPCLovable = false;
        public static bool EnablePromotionFeature = false;

        /// <summary>
        /// Set once in OnInitializeMelon, so it is null until MelonLoader has called that method.
        /// </summary>
        public static Plugin Instance;

        /// <summary>
        /// Saved at the end of a successful occupation. The only entry created in it here is
        /// EnableMod; the static sect IDs are plain fields, not preference entries.
        /// </summary>
        public MelonPreferences_Category _mainCategory;
        public MelonPreferences_Entry<bool> EnableMod;

        //自定义GUI变量
        Rect mainWindowRect = new Rect(100, 100, 700, 500);
        /// <summary>
        /// Set by F8 in OnUpdate and cleared by the close button and by EnterOwnSect; OnGUI returns
        /// early while it is false.
        /// </summary>
        bool _showMainWindow = false;
        Vector2 mainScrollPos;
        /// <summary>
        /// The occupy and rename tabs both use this for their sect list, so the list's scroll
        /// position carries over when the tab changes.
        /// </summary>
        Vector2 forceListScrollPos;
        /// <summary>
        /// Both tabs use this same name text. Picking a sect from either list overwrites it, and a
        /// successful occupation or rename clears it.
        /// </summary>
        string _inputSectName = "";
        /// <summary>
        /// Index into both _sectStyles and _sectColors, which are parallel arrays of equal length:
        /// index 2 picks style "霸业" together with color "#FF0000".
        /// </summary>
        int _selectedStyleIndex = 0;
        readonly string[] _sectStyles = new string[] { "仁义", "中庸", "霸业" };
        readonly string[] _sectColors = new string[] { "#00FF00", "#FFFFFF", "#FF0000" };

        // 选项变量
        private bool _clearMembers = true;  // 是否清空原门派弟子（独自称王）

        // NPC功能开关
        public bool _allNPCRecruitable = false;
        /// <summary>
        /// Each instance toggle is compared with the toggle's new value to detect a click, and only
        /// then copied to its static twin.
        /// </summary>
        public bool _allNPCKillable = false;
        public bool _allNPCLovable = false;
        public bool _enablePromotionFeature = false;  // 晋升贬黜罢黜功能开关

        // UI选项
        int _selectedForceIndex = 0;
        /// <summary>
        /// Index i in this list is used directly as the forceID when a sect is looked up, so entry
        /// order must match the game's force IDs. The text after "] " is the default name offered
        /// for that sect.
        /// </summary>
        readonly string[] _forceNames = new string[]
        {
            "[0] 长乐帮", "[1] 唐门", "[2] 药王谷", "[3] 丐帮", "[4] 飞龙门", "[5] 茅山派",
            "[6] 铸剑山庄", "[7] 五毒教", "[8] 阎罗殿", "[9] 大隐阁", "[10] 少林寺", "[11] 武当派",
            "[12] 霸刀门", "[13] 蓬莱派", "[14] 峨眉派", "[15] 崆峒派", "[16] 神机门", "[17] 霹雳堂",
            "[18] 金刚密宗", "[19] 天山派", "[20] 聚义门", "[21] 黄河帮", "[22] 八卦门", "[23] 海沙帮",
            "[24] 铁掌帮", "[25] 仙霞派", "[26] 巨鲸帮", "[27] 金龙帮", "[28] 青城派", "[29] 伏牛派"
        };

        // 标签页
        int _selectedTab = 0;
        /// <summary>
        /// Order matches cases 0, 1 and 2 of the switch in DrawMainWindow.
        /// </summary>
        readonly string[] _tabNames = new string[] { "占领/退门", "门派改名", "NPC功能" };

        /// <summary>
        /// Runs once when MelonLoader loads the mod. It registers the preference, applies the
        /// patches and logs the hotkey banner.
        /// </summary>
        public override void OnInitializeMelon()
        {
            Instance = this;

            // ========== init MelonPreferences ==========
            _mainCategory = MelonPreferences.CreateCategory(
                "CustomSectMod",
                "门派占领Mod"
            );

            EnableMod = _mainCategory.CreateEntry(
                "EnableMod",
                true,
                "启用门派占领"
            );
            // ========== init Harmony ==========
            var harmony = new HarmonyLib.Harmony("CustomSectMod");

            // 加载所有补丁
            harmony.PatchAll(typeof(CustomSectPatches));
            // PatchAll with a type applies the patch attributes declared on that one class. The
            // getter patches below are added by hand instead.
            harmony.PatchAll(typeof(NpcPromotionPatches));

            // 手动应用HeroData属性补丁（因为属性在运行时才可用）
            try
            {
                // The getter is found by property name at run time. GetProperty returns null when
                // no public property has that name, and the ?. then skips this patch instead of
                // throwing.
                var recruitAbleMethod = typeof(Il2Cpp.HeroData).GetProperty("recruitAble")?.GetGetMethod();
                if (recruitAbleMethod != null)
                {
                    // The prefix is named by a string, so it must match a method name in
                    // CustomSectPatches. All three patches share one try, so an exception in one
                    // skips the ones that follow it.
                    harmony.Patch(recruitAbleMethod,
                        prefix: new HarmonyMethod(typeof(CustomSectPatches), "HeroData_recruitAble_Prefix"));
                    LOG.Msg("[Harmony] recruitAble补丁已应用");
                }

                var loveAbleMethod = typeof(Il2Cpp.HeroData).GetProperty("loveAble")?.GetGetMethod();
                if (loveAbleMethod != null)
                {
                    harmony.Patch(loveAbleMethod,
                        prefix: new HarmonyMethod(typeof(CustomSectPatches), "HeroData_loveAble_Prefix"));
                    LOG.Msg("[Harmony] loveAble补丁已应用");
                }

                // speHero is the flag that ApplyNPCAttributeChanges clears for the "all killable"
                // option.
                var speHeroMethod = typeof(Il2Cpp.HeroData).GetProperty("speHero")?.GetGetMethod();
                if (speHeroMethod != null)
                {
                    harmony.Patch(speHeroMethod,
                        prefix: new HarmonyMethod(typeof(CustomSectPatches), "HeroData_speHero_Prefix"));
                    LOG.Msg("[Harmony] speHero补丁已应用");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and loading continues, so the mod runs without any
                // getter patches that were not applied.
                LOG.Error($"[Harmony] 应用NPC属性补丁失败: {ex.Message}");
            }
            LOG.Msg("========================================");
            LOG.Msg("门派占领Mod v1.0 已加载!");
            LOG.Msg("快捷键: F8 打开门派管理窗口");
            LOG.Msg("功能说明:");
            LOG.Msg("  - 选择游戏中0-29号门派");
            LOG.Msg("  - 自定义门派名称、风格");
            LOG.Msg("========================================");
        }

        /// <summary>
        /// Input.GetKeyDown is true only on the frame the key goes down, so holding F8 toggles the
        /// window once.
        /// </summary>
        public override void OnUpdate()
        {
            if (Input.GetKeyDown(KeyCode.F8))
            {
                _showMainWindow = !_showMainWindow;
            }
        }

        /// <summary>
        /// Unity may call this several times per frame, once per GUI event. The promotion UI is
        /// drawn first, whether or not this window is shown.
        /// </summary>
        public override void OnGUI()
        {

            NpcPromotionPatches.OnGUI();
            // Returning here also skips the click handling and font changes while the window is
            // hidden.
            if (!_showMainWindow) return;

            // 检查是否在主界面窗口区域内点击
            if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp)
            {
                Vector2 mousePos = Event.current.mousePosition;
                // Tests against the rect stored by the previous GUI.Window call, which is where
                // the window was last drawn.
                if (mainWindowRect.Contains(mousePos))
                {
                    // 在主界面窗口内点击，消耗事件防止穿透
                    Event.current.Use();
                }
            }

            // These assignments change the shared GUI.skin on every pass, so any later IMGUI
            // control that uses the default skin also gets size 14.
            GUI.skin.label.fontSize = 14;
            GUI.skin.button.fontSize = 14;
            GUI.skin.textField.fontSize = 14;
            GUI.skin.toggle.fontSize = 14;

            // GUI.Window returns the rect after any drag, and storing it back keeps the window
            // where it was dragged. DrawMainWindow lays out the window's contents.
            mainWindowRect = GUI.Window(9876545, mainWindowRect, (GUI.WindowFunction)new Action<int>(DrawMainWindow), "门派占领管理 (F8切换)");
        }

        /// <summary>
        /// Window callback run inside GUI.Window for each GUI event. It draws the tab bar, the
        /// active tab inside a scroll view and a close button, and then makes the window draggable.
        /// </summary>
        void DrawMainWindow(int windowId)
        {
            GUILayout.Space(10);

            // 标签页
            GUILayout.BeginHorizontal();
            for (int i = 0; i < _tabNames.Length; i++)
            {
                // Each tab gets its own copy of the button style, so the yellow bold highlight on
                // the selected tab does not change the shared skin style.
                GUIStyle tabStyle = new GUIStyle(GUI.skin.button);
                tabStyle.fontSize = 14;
                if (_selectedTab == i)
                {
                    tabStyle.normal.textColor = Color.yellow;
                    tabStyle.fontStyle = FontStyle.Bold;
                }
                // True in the GUI pass that handles the click, and the switch below already uses
                // the new index in that same pass.
                if (GUILayout.Button(_tabNames[i], tabStyle, GUILayout.Height(35)))
                {
                    _selectedTab = i;
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // One outer scroll view, 680 by 400, holds whichever tab is active. The sect lists in
            // the first two tabs nest a second scroll view inside it.
            mainScrollPos = GUILayout.BeginScrollView(mainScrollPos, GUILayout.Width(680), GUILayout.Height(400));

            // 根据选中的标签页显示不同内容
            switch (_selectedTab)
            {
                case 0:
                    DrawOccupyOrLeaveTab();
                    break;
                case 1:
                    DrawRenameTab();
                    break;
                case 2:
                    DrawNPCFunctionTab();
                    break;
            }

            GUILayout.EndScrollView();

            GUILayout.Space(10);

            // 关闭按钮
            if (GUILayout.Button("关闭", GUILayout.Height(30)))
            {
                _showMainWindow = false;
            }

            // The rect is in window-local coordinates starting at 0,0, so any part of the window
            // that no control claims first acts as a drag handle.
            GUI.DragWindow(new Rect(0, 0, mainWindowRect.width, mainWindowRect.height));
        }


        /// <summary>
        /// 绘制占领/退门标签页
        /// </summary>
        void DrawOccupyOrLeaveTab()
        {
            // 当前状态显示
            DrawSectInfoSection();

            // The layout below branches on PlayerSectID: below zero shows the occupy form, and
            // zero or above shows the enter and abandon buttons. OccupySelectedSect and
            // AbandonSect switch this tab just by setting that field.
            GUILayout.Space(15);

            // 根据是否拥有门派显示不同界面
            if (PlayerSectID < 0)
            {
                // 未拥有门派 - 显示占领界面
                GUILayout.BeginVertical("Box");
                GUILayout.Label("【占领门派】", new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.green } });
                GUILayout.Space(10);

                GUILayout.Label("选择要占领的门派:", GUILayout.Height(25));

                forceListScrollPos = GUILayout.BeginScrollView(forceListScrollPos, GUILayout.Height(150));
                for (int i = 0; i < _forceNames.Length; i++)
                {
                    GUIStyle forceStyle = new GUIStyle(GUI.skin.button);
                    if (_selectedForceIndex == i)
                    {
                        forceStyle.normal.textColor = Color.yellow;
                        forceStyle.fontStyle = FontStyle.Bold;
                    }
                    if (GUILayout.Button(_forceNames[i], forceStyle, GUILayout.Height(30)))
                    {
                        _selectedForceIndex = i;
                        // 自动填入门派名称（去掉序号前缀）
                        string fullName = _forceNames[_selectedForceIndex];
                        // Strips the "[n] " prefix. For "[12] 霸刀门" the ']' is at index 3 and the
                        // substring starts at 5, giving "霸刀门". The length check means an entry
                        // with nothing after the prefix leaves the name as it was.
                        int bracketIndex = fullName.IndexOf(']');
                        if (bracketIndex > 0 && bracketIndex + 2 < fullName.Length)
                        {
                            _inputSectName = fullName.Substring(bracketIndex + 2);
                        }
                    }
                }
                GUILayout.EndScrollView();

                GUILayout.Space(10);

                // 自定义门派名称
                GUILayout.Label("新门派名称:", GUILayout.Height(25));
                // TextField returns the edited string on each pass, and assigning it back is what
                // keeps typed text. A click in the list above replaces it.
                _inputSectName = GUILayout.TextField(_inputSectName, GUILayout.Height(25));

                GUILayout.Space(10);

                // 门派风格
                GUILayout.Label("门派风格:", GUILayout.Height(25));
                GUILayout.BeginHorizontal();
                for (int i = 0; i < _sectStyles.Length; i++)
                {
                    GUIStyle styleStyle = new GUIStyle(GUI.skin.button);
                    if (_selectedStyleIndex == i)
                    {
                        styleStyle.normal.textColor = Color.yellow;
                        styleStyle.fontStyle = FontStyle.Bold;
                    }
                    // The chosen index sets both the forceStyle text and the color written to the
                    // sect on occupation.
                    if (GUILayout.Button(_sectStyles[i], styleStyle, GUILayout.Height(30)))
                    {
                        _selectedStyleIndex = i;
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.Space(10);


                // 选项：清空原门派弟子
                GUILayout.BeginHorizontal();
                // Decides which branch OccupySelectedSect takes. It defaults to on.
                _clearMembers = GUILayout.Toggle(_clearMembers, "清空原门派弟子（玩家独自当掌门）", GUILayout.Height(25));
                GUILayout.EndHorizontal();

                GUILayout.Space(5);
                if (_clearMembers)
                {
                    GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
                    hintStyle.normal.textColor = Color.yellow;
                    hintStyle.fontSize = 12;
                    GUILayout.Label("开启后，原门派弟子将变为江湖修士，玩家独自担任掌门", hintStyle);
                }
                else
                {
                    GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
                    hintStyle.normal.textColor = Color.cyan;
                    hintStyle.fontSize = 12;
                    GUILayout.Label("关闭后，保留原门派弟子，原掌门变为副掌门", hintStyle);
                }

                GUILayout.Space(15);

                GUILayout.BeginHorizontal();
                // The button only calls OccupySelectedSect; the checks on the name, the player and
                // an existing sect are all made there.
                if (GUILayout.Button("确认占领", GUILayout.Height(40)))
                {
                    OccupySelectedSect();
                }
                GUILayout.EndHorizontal();

                GUILayout.EndVertical();
            }
            else
            {
                // 已拥有门派 - 显示退出界面
                GUILayout.BeginVertical("Box");
                GUILayout.Label("【退出门派】", new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.red } });
                GUILayout.Space(10);

                GUIStyle warnStyle = new GUIStyle(GUI.skin.label);
                warnStyle.fontSize = 14;
                warnStyle.normal.textColor = Color.white;

                GUILayout.Label("当前身份: 掌门", warnStyle);
                // Shows the live sect name when the force record exists, otherwise the name parsed
                // from the list.
                GUILayout.Label($"所属门派: {GetForceNameByID(PlayerSectID)}", warnStyle);

                GUILayout.Space(15);

                GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
                hintStyle.fontSize = 12;
                hintStyle.normal.textColor = Color.yellow;
                GUILayout.Label("警告：退出门派后，你将变回江湖散人，", hintStyle);
                GUILayout.Label("门派将重新由系统接管。", hintStyle);

                GUILayout.Space(15);

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("进入门派", GUILayout.Height(40)))
                {
                    EnterOwnSect();
                }
                if (GUILayout.Button("放弃掌门之位", GUILayout.Height(40)))
                {
                    // Takes effect at once, with no confirmation step.
                    AbandonSect();
                }
                GUILayout.EndHorizontal();

                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// 绘制门派改名标签页
        /// </summary>
        void DrawRenameTab()
        {
            GUILayout.BeginVertical("Box");
            GUILayout.Label("【门派改名】", new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.cyan } });
            GUILayout.Space(10);

            // 显示当前门派信息
            if (PlayerSectID >= 0)
            {
                GUIStyle infoStyle = new GUIStyle(GUI.skin.label);
                infoStyle.fontSize = 14;
                infoStyle.normal.textColor = Color.green;

                GUILayout.Label($"当前门派: {GetForceNameByID(PlayerSectID)}", infoStyle);
            }
            else
            {
                GUIStyle infoStyle = new GUIStyle(GUI.skin.label);
                infoStyle.fontSize = 14;
                infoStyle.normal.textColor = Color.yellow;

                GUILayout.Label("当前状态: 江湖散人（未加入门派）", infoStyle);
            }

            GUILayout.Space(15);

            // 选择门派
            GUILayout.Label("选择要改名的门派:", GUILayout.Height(25));

            // Uses the same scroll position and _selectedForceIndex as the occupy tab, so a sect
            // picked in one tab is still selected in the other.
            forceListScrollPos = GUILayout.BeginScrollView(forceListScrollPos, GUILayout.Height(150));
            for (int i = 0; i < _forceNames.Length; i++)
            {
                GUIStyle forceStyle = new GUIStyle(GUI.skin.button);
                if (_selectedForceIndex == i)
                {
                    forceStyle.normal.textColor = Color.yellow;
                    forceStyle.fontStyle = FontStyle.Bold;
                }
                if (GUILayout.Button(_forceNames[i], forceStyle, GUILayout.Height(30)))
                {
                    _selectedForceIndex = i;
                    string fullName = _forceNames[_selectedForceIndex];
                    int bracketIndex = fullName.IndexOf(']');
                    if (bracketIndex > 0 && bracketIndex + 2 < fullName.Length)
                    {
                        _inputSectName = fullName.Substring(bracketIndex + 2);
                    }
                }
            }
            GUILayout.EndScrollView();

            GUILayout.Space(10);

            // 输入新名称
            GUILayout.Label("新名称:", GUILayout.Height(25));
            _inputSectName = GUILayout.TextField(_inputSectName, GUILayout.Height(30));

            GUILayout.Space(15);

            // 确认按钮
            GUILayout.BeginHorizontal();
            // Any listed sect can be renamed, whether or not the player leads it.
            if (GUILayout.Button("确认改名", GUILayout.Height(40)))
            {
                RenameSelectedSect();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
            hintStyle.fontSize = 12;
            hintStyle.normal.textColor = Color.gray;
            GUILayout.Label("提示：改名会同时修改门派所有相关区域的名称", hintStyle);

            GUILayout.EndVertical();
        }

        /// <summary>
        /// 绘制NPC功能标签页
        /// </summary>
        void DrawNPCFunctionTab()
        {
            GUILayout.BeginVertical("Box");
            GUILayout.Label("【NPC功能开关】", new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.magenta } });
            GUILayout.Space(15);

            // 所有NPC可招募
            GUILayout.BeginHorizontal();
            // Toggle returns the new state on each pass. Acting only when it differs from the
            // stored value means the log and the world-wide rewrite happen once per click, not
            // once per frame.
            bool newRecruitable = GUILayout.Toggle(_allNPCRecruitable, "所有NPC可招募", GUILayout.Height(30));
            if (newRecruitable != _allNPCRecruitable)
            {
                _allNPCRecruitable = newRecruitable;
                AllNPCRecruitable = newRecruitable;
                LOG.Msg(_allNPCRecruitable ? "已开启：所有NPC可招募" : "已关闭：所有NPC可招募");
                // Rewrites every hero in the world right away.
                ApplyNPCAttributeChanges();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // 所有NPC可杀
            GUILayout.BeginHorizontal();
            bool newKillable = GUILayout.Toggle(_allNPCKillable, "所有NPC可杀（取消特殊NPC限制）", GUILayout.Height(30));
            if (newKillable != _allNPCKillable)
            {
                _allNPCKillable = newKillable;
                AllNPCKillable = newKillable;
                LOG.Msg(_allNPCKillable ? "已开启：所有NPC可杀" : "已关闭：所有NPC可杀");
                ApplyNPCAttributeChanges();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // 所有NPC可恋爱
            GUILayout.BeginHorizontal();
            bool newLovable = GUILayout.Toggle(_allNPCLovable, "所有NPC可恋爱", GUILayout.Height(30));
            if (newLovable != _allNPCLovable)
            {
                _allNPCLovable = newLovable;
                AllNPCLovable = newLovable;
                LOG.Msg(_allNPCLovable ? "已开启：所有NPC可恋爱" : "已关闭：所有NPC可恋爱");
                ApplyNPCAttributeChanges();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(15);

            // 启用晋升贬黜罢黜功能
            GUILayout.BeginHorizontal();
            // This switch only sets the two flags; unlike the three above it does not call
            // ApplyNPCAttributeChanges.
            bool newPromotion = GUILayout.Toggle(_enablePromotionFeature, "启用晋升贬黜罢黜功能", GUILayout.Height(30));
            if (newPromotion != _enablePromotionFeature)
            {
                _enablePromotionFeature = newPromotion;
                EnablePromotionFeature = newPromotion;
                LOG.Msg(_enablePromotionFeature ? "已开启：晋升贬黜罢黜功能" : "已关闭：晋升贬黜罢黜功能");
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(20);

            // 功能说明
            GUIStyle hintStyle = new GUIStyle(GUI.skin.label);
            hintStyle.fontSize = 12;
            hintStyle.normal.textColor = Color.gray;
            GUILayout.Label("说明：", hintStyle);
            GUILayout.Label("• 可招募：所有NPC都可以被招募入队", hintStyle);
            GUILayout.Label("• 可杀：取消特殊NPC保护，可以击杀任何NPC", hintStyle);
            GUILayout.Label("• 可恋爱：所有NPC都可以被追求和结婚", hintStyle);
            GUILayout.Label("• 晋升贬黜罢黜：在NPC面板显示操作按钮", hintStyle);
            GUILayout.Label("  - 晋升：提升NPC等级（武者→宗师）", hintStyle);
            GUILayout.Label("  - 贬黜：降低NPC等级（宗师→武者）", hintStyle);
            GUILayout.Label("  - 罢黜：将NPC逐出门派", hintStyle);

            GUILayout.EndVertical();
        }

        /// <summary>
        /// 通过门派ID获取门派名称
        /// </summary>
        string GetForceNameByID(int forceID)
        {
            // Prefers the live name from world data, which reflects renames. The list text is used
            // only when no force has this ID, and an ID outside 0 to 29 gets the fixed unknown
            // label.
            ForceData force = GetSectByID(forceID);
            if (force != null)
            {
                return force.forceName;
            }
            // 如果找不到，尝试从索引推断名称
            if (forceID >= 0 && forceID < _forceNames.Length)
            {
                string fullName = _forceNames[forceID];
                int bracketIndex = fullName.IndexOf(']');
                if (bracketIndex > 0 && bracketIndex + 2 < fullName.Length)
                {
                    return fullName.Substring(bracketIndex + 2);
                }
            }
            return "未知门派";
        }

        /// <summary>
        /// Status box at the top of the occupy tab. It reads the live force record when one matches
        /// PlayerSectID.
        /// </summary>
        void DrawSectInfoSection()
        {
            GUILayout.BeginVertical("Box");
            GUILayout.Label("【当前状态】", new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.yellow } });
            GUILayout.Space(10);

            if (PlayerSectID < 0)
            {
                GUILayout.Label("当前身份: 江湖散人", new GUIStyle(GUI.skin.label) { fontSize = 14, normal = { textColor = Color.gray } });
                GUILayout.Label("暂无门派，可以占领一个门派成为掌门");
            }
            else
            {
                ForceData mySect = GetSectByID(PlayerSectID);
                if (mySect != null)
                {
                    GUIStyle sectStyle = new GUIStyle(GUI.skin.label);
                    sectStyle.fontSize = 16;
                    sectStyle.normal.textColor = Color.green;

                    GUILayout.Label($"当前身份: 【{mySect.forceName}】掌门", sectStyle);
                    GUILayout.Label($"门派风格: {mySect.forceStyle}");
                    GUILayout.Label($"门派等级: {mySect.forceLv}级");
                    // ownHeros may be null here, and the ?? shows 0 in that case.
                    GUILayout.Label($"门派成员: {mySect.ownHeros?.Count ?? 0}人");
                }
                else
                {
                    // Reached when PlayerSectID is set but GetSectByID finds nothing, for example
                    // when no world data is loaded. The raw ID is shown instead.
                    GUILayout.Label($"当前身份: 掌门 (门派ID: {PlayerSectID})",
                        new GUIStyle(GUI.skin.label) { normal = { textColor = Color.yellow } });
                }
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// 应用NPC属性修改 - 直接修改游戏内所有NPC的属性
        /// </summary>
        void ApplyNPCAttributeChanges()
        {
            try
            {
                // Both GameController.Instance and worldData are null-guarded. Without a loaded
                // world the method logs and returns without changing anything.
                var worldData = GameController.Instance?.worldData;
                if (worldData?.Heros == null)
                {
                    LOG.Msg("无法获取NPC数据");
                    return;
                }

                // Each flag only writes its permissive value, and a flag that is off writes
                // nothing. Switching one off therefore leaves values written earlier in place. The
                // count includes every visited hero, whether or not any flag is on.
                int modifiedCount = 0;
                foreach (var hero in worldData.Heros)
                {
                    // Entries with heroID 0 are skipped, the same test used when members are
                    // detached in OccupySelectedSect.
                    if (hero == null || hero.heroID == 0) continue;

                    // 直接修改NPC的属性
                    if (AllNPCRecruitable)
                    {
                        hero.recruitAble = true;
                    }
                    if (AllNPCLovable)
                    {
                        hero.loveAble = true;
                    }
                    if (AllNPCKillable)
                    {
                        hero.speHero = false;  // 取消特殊NPC保护
                    }
                    modifiedCount++;
                }
                LOG.Msg($"已修改 {modifiedCount} 个NPC的属性");
                LOG.Msg($"  可招募: {AllNPCRecruitable}, 可恋爱: {AllNPCLovable}, 可杀: {AllNPCKillable}");
            }
            catch (Exception ex)
            {
                LOG.Error($"ApplyNPCAttributeChanges error: {ex.Message}");
            }
        }
        /// <summary>
        /// Makes the sect chosen in the list the player's own. It renames and restyles the sect,
        /// makes the player its leader, strips or keeps its members, renames its areas and records
        /// PlayerSectID. All steps run in this order inside one try, so an exception partway leaves
        /// the earlier changes in place.
        /// </summary>
        void OccupySelectedSect()
        {
            try
            {
                // Trim means a name made only of spaces counts as empty.
                if (string.IsNullOrEmpty(_inputSectName.Trim()))
                {
                    LOG.Msg("错误：门派名称不能为空！");
                    return;
                }

                var worldData = GameController.Instance?.worldData;
                // Player() is called only when worldData is not null, and a null result from
                // either stops the method before any change.
                HeroData player = worldData?.Player();
                if (player == null)
                {
                    LOG.Msg("错误：无法获取玩家数据！");
                    return;
                }

                // 如果玩家已经有门派了，不能占领新门派
                if (PlayerSectID >= 0)
                {
                    // Stops a second sect from being taken. DrawOccupyOrLeaveTab already hides
                    // this form when PlayerSectID is 0 or more.
                    LOG.Msg("你当前已是掌门，无法占领新门派！");
                    return;
                }

                // 获取选中的门派ID
                int targetSectIndex = _selectedForceIndex;
                LOG.Msg($"开始占领门派ID: {targetSectIndex}");

                // 查找目标门派
                ForceData targetSect = null;

                // 遍历查找目标门派
                foreach (var force in worldData.Forces)
                {
                    // The list index is used as the forceID in a linear search. With no match, the
                    // method returns before changing anything.
                    if (force.forceID == targetSectIndex)
                    {
                        targetSect = force;
                        break;
                    }
                }

                if (targetSect == null)
                {
                    LOG.Error($"找不到ID为{targetSectIndex}的门派数据！");
                    return;
                }

                LOG.Msg($"找到门派: {targetSect.forceName}");
                LOG.Msg($"原掌门ID: {targetSect.leader}");

                // 保存原门派信息（用于判断）
                int originalLeaderID = targetSect.leader;

                // 门派信息修改（风格转换）
                targetSect.forceName = _inputSectName.Trim();
                // Style and color come from the same index, so they stay paired.
                targetSect.forceStyle = _sectStyles[_selectedStyleIndex];
                // originalLeaderID was read above, before this overwrite, because the keep branch
                // still needs the former leader.
                targetSect.leader = player.heroID;
                targetSect.color = _sectColors[_selectedStyleIndex];

                // 根据选项处理弟子
                if (_clearMembers)
                {
                    LOG.Msg("清空模式：将原门派成员变为江湖修士");

                    // 将旧门派成员变为江湖修士（断绝关系）
                    foreach (var heroID in targetSect.ownHeros)
                    {
                        // Members are resolved through worldData.GetHero, and entries that resolve
                        // to null or heroID 0 are left alone. If the player is on this list they
                        // are detached here too, but their fields are set again after both
                        // branches.
                        HeroData hero = worldData.GetHero(heroID);
                        if (hero != null && hero.heroID != 0)
                        {
                            // -1 is the same belongForceID that AbandonSect gives the player,
                            // meaning no force.
                            hero.belongForceID = -1;
                            hero.isLeader = false;
                        }
                    }

                    // 清空原门派成员列表
                    targetSect.ownHeros.Clear();
                    // After Clear the player is the only member, and RecalculateForceResources
                    // then counts only them.
                    targetSect.ownHeros.Add(player.heroID);

                    // 清空资源统计
                    LOG.Msg("清空门派资源统计");

                    // 清空资源存储
                    if (targetSect.resourceStore != null)
                    {
                        for (int i = 0; i < targetSect.resourceStore.Count; i++)
                        {
                            // Every stored resource amount drops to zero. Unlike the totals below,
                            // nothing recomputes these afterwards.
                            targetSect.resourceStore[i] = 0;
                        }
                    }

                    // 清空门派等级统计
                    if (targetSect.heroLvNum != null)
                    {
                        for (int i = 0; i < targetSect.heroLvNum.Count; i++)
                        {
                            targetSect.heroLvNum[i] = 0;
                        }
                    }

                    // 清空俸禄统计
                    targetSect.totalSalary = 0;

                    // 清空人口统计
                    targetSect.totalPopulation = 0;

                    // 重新计算资源统计（根据玩家等级）
                    player.heroForceLv = 5;
                    // The player's level is set to 5 just above, so the recalculation counts them
                    // at the top salary. With the player as the only member, resourceChange[0]
                    // becomes -100, totalSalary 100 and heroLvNum[5] 1, replacing the zeroed
                    // totals above.
                    RecalculateForceResources(targetSect, worldData);

                    LOG.Msg("门派资源统计已清空并重新计算");
                }
                else
                {
                    LOG.Msg("保留模式：原掌门变为副掌门");

                    // 保留原掌门，将其移除掌门身份
                    LOG.Msg($"处理原掌门 (ID: {originalLeaderID})");

                    // 处理原掌门
                    if (originalLeaderID != 0 && originalLeaderID != player.heroID)
                    {
                        // A leader ID of 0, or the player's own ID, counts as having no former
                        // leader. Only isLeader is cleared; the former leader keeps their force
                        // membership and level.
                        HeroData oldLeader = worldData.GetHero(originalLeaderID);
                        if (oldLeader != null)
                        {
                            oldLeader.isLeader = false;
                            LOG.Msg($"原掌门 {oldLeader.heroName} (ID:{originalLeaderID}) 已取消掌门身份");
                        }
                        else
                        {
                            LOG.Msg($"警告: 找不到原掌门 (ID:{originalLeaderID})");
                        }
                    }
                    else
                    {
                        LOG.Msg("原掌门是玩家或无效ID，无需处理");
                    }

                    // 确保玩家自己在门派成员列表中（作为掌门）
                    if (!targetSect.ownHeros.Contains(player.heroID))
                    {
                        // The Contains check keeps the player from being listed twice when they
                        // were already a member.
                        targetSect.ownHeros.Add(player.heroID);
                        LOG.Msg("已将玩家添加到门派成员列表");
                    }
                }

                // 获取门派主区域并改名
                AreaData mainArea = GetAreaByID(targetSect.mainAreaID);
                // Territory is renamed in three passes: the main area, each ID in ownAreasID, and
                // then every area whose belongForceID equals the selected index. An area matched
                // by more than one pass just gets the same name again.
                if (mainArea != null)
                {
                    // 更改区域名称
                    mainArea.areaName = targetSect.forceName;
                    // Only the main area sets PlayerAreaID, so if it is not found PlayerAreaID
                    // keeps its previous value.
                    PlayerAreaID = mainArea.areaID;
                }

                // 改名门派拥有的所有区域
                if (targetSect.ownAreasID != null)
                {
                    foreach (var areaID in targetSect.ownAreasID)
                    {
                        AreaData area = GetAreaByID(areaID);
                        if (area != null)
                        {
                            area.areaName = targetSect.forceName;
                        }
                    }
                }

                // 改名所有属于该门派的区域（包括通过其他方式归属的区域）
                if (worldData != null && worldData.Areas != null)
                {
                    int updatedCount = 0;
                    foreach (var area in worldData.Areas)
                    {
                        // Matches on the list index, which equals targetSect.forceID because the
                        // force was found by it.
                        if (area != null && area.belongForceID == targetSectIndex)
                        {
                            area.areaName = targetSect.forceName;
                            updatedCount++;
                        }
                    }
                    if (updatedCount > 0)
                    {
                        LOG.Msg($"已修改 {updatedCount} 个区域名称");
                    }
                }

                // 将玩家设置为门派掌门
                player.belongForceID = targetSect.forceID;
                LOG.Msg($"设置玩家 belongForceID = {player.belongForceID}");

                // Player fields are written after the member handling, so they end up set even if
                // the clear branch detached the player as a former member.
                player.heroForceLv = 5;
                LOG.Msg("设置玩家 heroForceLv = 5 (宗师/掌门)");

                // 将玩家设置为掌门
                player.isLeader = true;
                LOG.Msg("设置玩家 isLeader = true (掌门)");

                // 记录当前门派ID
                PlayerSectID = targetSect.forceID;

                LOG.Msg("========================================");
                LOG.Msg($"恭喜！你已成为【{targetSect.forceName}】掌门！");
                LOG.Msg($"门派风格: {targetSect.forceStyle}");
                LOG.Msg($"门派等级: {targetSect.forceLv}级");
                LOG.Msg($"门派ID: {targetSect.forceID}");
                LOG.Msg($"玩家所属势力: {player.belongForceID}");
                LOG.Msg("========================================");

                // 保存配置
                _mainCategory.SaveToFile(true);

                // 清空输入
                _inputSectName = "";
            }
            catch (Exception ex)
            {
                // Catching here keeps a failure from reaching OnGUI. Changes made before the throw
                // are not undone.
                LOG.Error($"OccupySelectedSect error: {ex.Message}");
                LOG.Error($"Stack trace: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Moves the player into their sect's area through the game's PlayerEnterArea. It uses
        /// PlayerAreaID, or the sect's mainAreaID when PlayerAreaID is 0 or less, and closes the
        /// window afterwards.
        /// </summary>
        void EnterOwnSect()
        {
            try
            {
                HeroData player = GameController.Instance?.worldData?.Player();
                if (player == null)
                {
                    LOG.Msg("错误：无法获取玩家数据！");
                    return;
                }

                // 优先使用已记录的区域ID，其次使用门派的mainAreaID
                if (PlayerAreaID <= 0)
                {
                    // ID 0 counts as no area for both values, so a sect whose mainAreaID is 0 is
                    // reported as having no territory.
                    ForceData mySect = GetSectByID(PlayerSectID);
                    if (mySect != null && mySect.mainAreaID > 0)
                    {
                        PlayerAreaID = mySect.mainAreaID;
                    }
                    else
                    {
                        LOG.Msg("错误：门派没有领地！");
                        return;
                    }
                }

                AreaData mySectArea = GetAreaByID(PlayerAreaID);
                if (mySectArea == null)
                {
                    LOG.Msg("错误：找不到门派领地！");
                    return;
                }

                LOG.Msg($"正在进入门派: {mySectArea.areaName}...");
                GameController.Instance?.PlayerEnterArea(mySectArea, true);
                LOG.Msg("已进入门派！");

                _showMainWindow = false;
            }
            catch (Exception ex)
            {
                LOG.Error($"EnterOwnSect error: {ex.Message}");
            }
        }

        /// <summary>
        /// Resets only the player's side: belongForceID -1, heroForceLv 0, isLeader false, and both
        /// static IDs. The force record itself still lists the player as leader and member and
        /// keeps the name and style set on occupation.
        /// </summary>
        void AbandonSect()
        {
            try
            {
                if (PlayerSectID < 0)
                {
                    LOG.Msg("你当前没有门派！");
                    return;
                }

                // 恢复玩家为武者身份
                var worldData = GameController.Instance?.worldData;
                HeroData player = worldData?.Player();
                // The name is read before PlayerSectID is cleared, because GetSectByID needs that
                // ID.
                ForceData wasMySect = GetSectByID(PlayerSectID);
                string sectName = wasMySect?.forceName ?? "未知门派";

                // Without player data the static IDs are still reset, so the tab goes back to the
                // occupy form either way.
                if (player != null)
                {
                    player.belongForceID = -1;
                    player.heroForceLv = 0;
                    player.isLeader = false;
                }

                PlayerSectID = -1;
                PlayerAreaID = 0;

                LOG.Msg($"你已放弃【{sectName}】掌门之位");
                LOG.Msg("你现在恢复为江湖武者身份");
            }
            catch (Exception ex)
            {
                LOG.Error($"AbandonSect error: {ex.Message}");
            }
        }

        /// <summary>
        /// Renames any listed sect and its territory with the same three area passes used on
        /// occupation, then asks the map to redraw. Unlike OccupySelectedSect it changes no
        /// members, leader or resources.
        /// </summary>
        void RenameSelectedSect()
        {
            try
            {
                if (string.IsNullOrEmpty(_inputSectName.Trim()))
                {
                    LOG.Msg("错误：门派名称不能为空！");
                    return;
                }

                var worldData = GameController.Instance?.worldData;
                if (worldData == null)
                {
                    LOG.Msg("错误：无法获取游戏数据！");
                    return;
                }

                // 获取选中的门派ID
                int targetForceIndex = _selectedForceIndex;

                // 查找目标门派
                ForceData targetForce = null;
                // Same lookup as in OccupySelectedSect: the list index is used as the forceID.
                foreach (var force in worldData.Forces)
                {
                    if (force.forceID == targetForceIndex)
                    {
                        targetForce = force;
                        break;
                    }
                }

                if (targetForce == null)
                {
                    LOG.Error($"找不到ID为{targetForceIndex}的门派数据！");
                    return;
                }

                // The old name is kept only for the log messages.
                string oldForceName = targetForce.forceName;
                string newName = _inputSectName.Trim();
                LOG.Msg($"开始改名: 从 [{oldForceName}] 改为 [{newName}]");
                LOG.Msg($"目标门派ID: {targetForceIndex}, 主区域ID: {targetForce.mainAreaID}");

                // 更改门派名称
                targetForce.forceName = newName;
                LOG.Msg("已修改门派名称");

                // 改名门派主区域
                AreaData mainArea = GetAreaByID(targetForce.mainAreaID);
                if (mainArea != null)
                {
                    mainArea.areaName = newName;
                    LOG.Msg($"已修改主区域名称 (ID: {targetForce.mainAreaID})");
                }
                else
                {
                    LOG.Msg($"警告: 找不到主区域 (ID: {targetForce.mainAreaID})");
                }

                // 改名门派拥有的所有区域
                int changedCount = 0;
                if (targetForce.ownAreasID != null)
                {
                    LOG.Msg($"门派拥有 {targetForce.ownAreasID.Count} 个区域");
                    foreach (var areaID in targetForce.ownAreasID)
                    {
                        AreaData area = GetAreaByID(areaID);
                        if (area != null)
                        {
                            area.areaName = newName;
                            changedCount++;
                        }
                    }
                    LOG.Msg($"已修改 {changedCount} 个门派拥有的区域");
                }

                // 改名所有属于该门派的区域（包括通过其他方式归属的区域）
                int updatedCount = 0;
                if (worldData != null && worldData.Areas != null)
                {
                    LOG.Msg($"游戏共有 {worldData.Areas.Count} 个区域");
                    foreach (var area in worldData.Areas)
                    {
                        if (area != null && area.belongForceID == targetForceIndex)
                        {
                            area.areaName = newName;
                            updatedCount++;
                        }
                    }
                    LOG.Msg($"已修改 {updatedCount} 个属于该门派的区域");
                }

                // Only this path calls the map refresh below; OccupySelectedSect renames areas
                // without calling it.
                LOG.Msg($"已将门派【{oldForceName}】改名为【{newName}】");
                LOG.Msg($"总计修改: 主区域1个 + 门派拥有区域{changedCount}个 + 所属区域{updatedCount}个");

                // 刷新地图显示
                RefreshMapDisplay();

                // 清空输入
                _inputSectName = "";
            }
            catch (Exception ex)
            {
                LOG.Error($"RenameSelectedSect error: {ex.Message}");
            }
        }

        // 工具方法
        public ForceData GetSectByID(int sectID)
        {
            // Linear scan of worldData.Forces for a matching forceID. It returns null when no
            // world is loaded, nothing matches or the scan throws, so callers need only a null
            // check.
            try
            {
                var worldData = GameController.Instance?.worldData;
                if (worldData == null) return null;

                foreach (var force in worldData.Forces)
                {
                    if (force.forceID == sectID)
                    {
                        return force;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"GetSectByID error: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Same scan pattern over worldData.Areas keyed by areaID. Loops that call it once per area
        /// rescan the whole area list on every call.
        /// </summary>
        AreaData GetAreaByID(int areaID)
        {
            try
            {
                var worldData = GameController.Instance?.worldData;
                if (worldData == null) return null;

                foreach (var area in worldData.Areas)
                {
                    if (area.areaID == areaID)
                    {
                        return area;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Error($"GetAreaByID error: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Looks up three refresh methods on the map controller by name through reflection and
        /// invokes each one that exists. A missing method is skipped without a message.
        /// </summary>
        void RefreshMapDisplay()
        {
            try
            {
                LOG.Msg("正在刷新地图显示...");

                // 通过BigMapController刷新地图
                BigMapController mapController = BigMapController.Instance;
                // With no controller instance nothing is called, but the completion line is still
                // logged.
                if (mapController != null)
                {
                    // 查找并调用刷新方法
                    var mapType = mapController.GetType();
                    
                    // 尝试调用Refresh方法
                    var refreshMethod = mapType.GetMethod("Refresh", 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    // GetMethod with a name alone throws when several overloads share that name,
                    // and Invoke with null arguments needs a parameterless method. Either
                    // exception goes to the catch and skips the remaining calls.
                    if (refreshMethod != null)
                    {
                        refreshMethod.Invoke(mapController, null);
                        LOG.Msg("已调用BigMapController.Refresh()");
                    }
                    
                    // 尝试调用RefreshAllArea方法
                    var refreshAreaMethod = mapType.GetMethod("RefreshAllArea", 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (refreshAreaMethod != null)
                    {
                        refreshAreaMethod.Invoke(mapController, null);
                        LOG.Msg("已调用BigMapController.RefreshAllArea()");
                    }
                    
                    // 尝试调用RefreshForce方法
                    var refreshForceMethod = mapType.GetMethod("RefreshForce", 
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (refreshForceMethod != null)
                    {
                        refreshForceMethod.Invoke(mapController, null);
                        LOG.Msg("已调用BigMapController.RefreshForce()");
                    }
                }
                
                LOG.Msg("地图显示刷新完成");
            }
            catch (Exception ex)
            {
                LOG.Error($"刷新地图显示失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 重新计算门派资源收支
        /// 根据门派成员的等级计算俸禄支出，并统计资源收支
        /// </summary>
        void RecalculateForceResources(ForceData force, WorldData worldData)
        {
            // Rebuilds the force's money change, salary total, population and level counts from
            // its current members and owned areas. The amounts in resourceStore are not touched.
            try
            {
                LOG.Msg("重新计算门派资源收支...");

                // 初始化资源收支变化量
                if (force.resourceChange == null)
                {
                    // The field is an Il2Cpp list, so a replacement has to be of that type. It is
                    // created only when the field is null.
                    force.resourceChange = new Il2CppSystem.Collections.Generic.List<float>();
                }

                // 确保列表有6个元素
                while (force.resourceChange.Count < 6)
                {
                    // Pads the list to six entries because the loop below writes indexes 0 to 5. A
                    // longer list keeps its extra entries as they are.
                    force.resourceChange.Add(0f);
                }

                // 计算俸禄支出（根据成员等级）
                // 等级对应月俸禄：0-none, 1-5, 2-10, 3-20, 4-50, 5-100
                float totalSalaryExpense = 0f;
                // Indexed by heroForceLv. Members at levels 5, 3 and 1 give 100 + 20 + 5 = 125, so
                // resourceChange[0] becomes -125 and totalSalary 125. Levels outside 0 to 5 add
                // nothing.
                int[] salaryPerLevel = { 0, 5, 10, 20, 50, 100 };

                foreach (int heroID in force.ownHeros)
                {
                    // Member IDs that resolve to null are skipped, not counted.
                    HeroData hero = worldData.GetHero(heroID);
                    if (hero != null)
                    {
                        int level = hero.heroForceLv;
                        if (level >= 0 && level < salaryPerLevel.Length)
                        {
                            totalSalaryExpense += salaryPerLevel[level];
                        }
                    }
                }

                // 更新资源收支（清空之前的收支记录，只保留俸禄支出）
                for (int i = 0; i < 6; i++)
                {
                    // All six entries are zeroed first, so afterwards only index 0 holds a value.
                    force.resourceChange[i] = 0f;
                }
                force.resourceChange[0] = -totalSalaryExpense;  // 银钱支出

                // 计算总俸禄
                force.totalSalary = (int)totalSalaryExpense;

                // 计算人口（统计领地内居民数量）
                int totalPopulation = 0;
                if (force.ownAreasID != null)
                {
                    foreach (int areaID in force.ownAreasID)
                    {
                        AreaData area = GetAreaByID(areaID);
                        if (area != null)
                        {
                            // Each area's people value is cast to int before it is added, which
                            // drops any fraction per area. Only areas listed in ownAreasID count,
                            // not those that only match by belongForceID.
                            totalPopulation += (int)area.people;
                        }
                    }
                }
                force.totalPopulation = totalPopulation;

                // 重新统计弟子等级分布
                if (force.heroLvNum != null)
                {
                    // 清空等级统计
                    for (int i = 0; i < force.heroLvNum.Count; i++)
                    {
                        // heroLvNum is reset and refilled in place without changing its length,
                        // and levels at or above its Count go uncounted.
                        force.heroLvNum[i] = 0;
                    }

                    // 重新统计每个等级的弟子数量
                    foreach (int heroID in force.ownHeros)
                    {
                        HeroData hero = worldData.GetHero(heroID);
                        if (hero != null && hero.heroForceLv >= 0 && hero.heroForceLv < force.heroLvNum.Count)
                        {
                            force.heroLvNum[hero.heroForceLv]++;
                        }
                    }
                }

                LOG.Msg("资源收支计算完成:");
                LOG.Msg($"  银钱变化: {force.resourceChange[0]:F1} (俸禄支出: {totalSalaryExpense:F1})");
                LOG.Msg($"  总俸禄: {force.totalSalary}");
                LOG.Msg($"  总人口: {force.totalPopulation}");
                // Reads heroLvNum[0] through [5], so the list needs at least six entries. When it
                // is null or shorter, the exception is caught below after every field has already
                // been written.
                LOG.Msg($"  弟子统计: Lv0={force.heroLvNum[0]}, Lv1={force.heroLvNum[1]}, Lv2={force.heroLvNum[2]}, Lv3={force.heroLvNum[3]}, Lv4={force.heroLvNum[4]}, Lv5={force.heroLvNum[5]}");
            }
            catch (Exception ex)
            {
                LOG.Error($"RecalculateForceResources error: {ex.Message}");
                LOG.Error($"Stack trace: {ex.StackTrace}");
            }
        }
    }
}
