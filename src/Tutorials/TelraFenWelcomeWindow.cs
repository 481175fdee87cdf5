/*
 * Shows a welcome editor window when the editor loads and from a menu item. The window has a
 * header, a page navigation bar and a scrolling page area built from Page, Section and Card data.
 * Initialize pushes MainPage onto a SlidePageNavigationHelper, and OnGUI draws the header and
 * navigation, then every page the helper enumerates. Each section lays its cards out in rows, and
 * each card's buttons either run a delayed action or push the card's sub page onto the helper. A
 * card whose asset path has no file gets disabled buttons and an import button for its package.
 */
using Sirenix.OdinInspector.Editor;
using Sirenix.Utilities;
using Sirenix.Utilities.Editor;
using System.IO;
using UnityEditor;
using UnityEngine;
using System;
using Sirenix.OdinInspector;

namespace BriraDor.Unity.Elements.Editor.Tutorials
{ 
    public class TelraFenWelcomeWindow : OdinEditorWindow
    {
        /// <summary>
        /// Set by the constructor to the most recently constructed window.
        /// </summary>
        private static TelraFenWelcomeWindow Instance;
        /// <summary>
        /// Drawn as the icon beside the header title in DrawHeader.
        /// </summary>
        public Texture2D TelraFenLogo;

        /// <summary>
        /// Unit of navigation: MainPage is pushed as the first page, and a card's SubPage is pushed
        /// on top when its button is pressed.
        /// </summary>
        [HideReferenceObjectPicker]
        public class Page
        {
            public string Title;
            public Section[] Sections = new Section[0];
        }

        /// <summary>
        /// Drawn by DrawPage in this order: title label if set, then the OnInspectorGUI callback,
        /// then the cards in rows.
        /// </summary>
        [HideReferenceObjectPicker]
        public class Section
        {
            [FoldoutGroup("$Title")]
            public string Title;
            [FoldoutGroup("$Title")]
            public Card[] Cards = new Card[0];
            /// <summary>
            /// Cards per row, replaced by 1 whenever the window is narrower than 470 pixels.
            /// </summary>
            public int ColCount = 2;

            /// <summary>
            /// Defaults to an empty delegate so DrawPage can call it for every section without a
            /// null check.
            /// </summary>
            public Action<TelraFenWelcomeWindow> OnInspectorGUI = x => { };
        }

        [HideReferenceObjectPicker]
        public class Card
        {
            [FoldoutGroup("$Title")]
            public string Title;
            [Multiline]
            [FoldoutGroup("$Title")]
            public string Description;
            /// <summary>
            /// Path of a package file offered for import when the asset is missing; its file name
            /// without extension becomes the button label.
            /// </summary>
            [FoldoutGroup("$Title")]
            public string Package;
            /// <summary>
            /// When set and no file exists at this path, the card's buttons are disabled and the
            /// import button appears.
            /// </summary>
            [FoldoutGroup("$Title")]
            public string AssetPathFromPackage;
            [FoldoutGroup("$Title")]
            public Page SubPage;
            /// <summary>
            /// Label of the sub page button; when null the sub page's own Title is used instead.
            /// </summary>
            [FoldoutGroup("$Title")]
            public string SubPageTitle;
            /// <summary>
            /// Background for this card; when null the shared cardStyle is drawn with a translucent
            /// tint.
            /// </summary>
            [FoldoutGroup("$Title")]
            public GUIStyle Style;
            [FoldoutGroup("$Title")]
            public BtnAction[] CustomActions = new BtnAction[0];
        }

        /// <summary>
        /// A card button: Name is the label and Action runs after the current GUI event, through
        /// UnityEditorEventUtility.DelayAction.
        /// </summary>
        [HideReferenceObjectPicker]
        public class BtnAction
        {

            public string Name;
            public Action Action;

            public BtnAction(string name, Action action)
            {
                this.Name = name;
                this.Action = action;
            }
        }

        /// <summary>
        /// Styles are static so every window shares them; InitStyles builds each one the first time
        /// it is null.
        /// </summary>
        internal static Color lightSkinBgColor;
        internal static GUIStyle sectionTitleLabelStyle;
        internal static GUIStyle cardTitleStyle;
        internal static GUIStyle logoTitleStyle;
        internal static GUIStyle cardStylePadding;
        internal static GUIStyle cardStyle;
        internal static GUIStyle headerBtnStyle;
        private Vector2 scrollPos;
        private SlidePageNavigationHelper<Page> pager;
        /// <summary>
        /// Content width of the scroll area, used to size card columns; it is kept between events
        /// because layout passes report a zero rect.
        /// </summary>
        private float width;

        public TelraFenWelcomeWindow()
        {
            Instance = this;
        }

        /// <summary>
        /// InitializeOnLoadMethod runs this after each script load, so the window opens on every
        /// reload; delayCall postpones the opening until the editor's next update.
        /// </summary>
        [MenuItem("Tutorial/Show Start TelraFen")]
        [InitializeOnLoadMethod]
        public static void StartUp()
        {
            EditorApplication.delayCall += () =>
            {
                ShowWindow();
            };
        }

        public static void ShowWindow()
        {
            // GetWindow returns the open window of this type, or creates one if none exists.
            EditorWindow.GetWindow<TelraFenWelcomeWindow>().Show();
        }

        public static void CloseWindow()
        {
            // Like ShowWindow, this goes through GetWindow, which creates a window if none is open
            // before closing it.
            EditorWindow.GetWindow<TelraFenWelcomeWindow>().Close();
        }

        protected override void Initialize()
        {
            // The pager starts with MainPage, labelled "Overview" in the navigation; padding is
            // zeroed so the header fills the full width.
            this.pager = new SlidePageNavigationHelper<Page>();
            this.pager.PushPage(MainPage, "Overview");
            this.WindowPadding = new Vector4(0f, 0f, 0f, 0f);
        }

        protected override void OnGUI()
        {
            this.InitStyles();

            Rect headerRect;
            // The rect of this vertical group is only real on repaint; it bounds the header and
            // navigation for the background and the bottom border.
            headerRect = EditorGUILayout.BeginVertical();

            // On the Pro skin the dark fill covers everything below the header; on the light skin
            // the box colour covers only the header area.
            if (UnityEditor.EditorGUIUtility.isProSkin == true)
            {
                EditorGUI.DrawRect(new Rect(0, headerRect.yMax, this.position.width, this.position.height), SirenixGUIStyles.DarkEditorBackground);
            }
            else
            {
                EditorGUI.DrawRect(new Rect(0, 0, this.position.width, headerRect.yMax), SirenixGUIStyles.BoxBackgroundColor);
            }

            this.DrawHeader();

            this.DrawPaging();


            EditorGUILayout.EndVertical();

            // Draws a one-pixel line along the bottom of the header group and no other edge.
            SirenixEditorGUI.DrawBorders(headerRect, 0, 0, 0, 1, SirenixGUIStyles.BorderColor);

            // Called after the header group closes, so the scroll view, which expands in height,
            // takes the rest of the window.
            this.DrawPages();
        }

        /// <summary>
        /// Each style is created only while its static field is null, so this is cheap on every
        /// OnGUI after the first.
        /// </summary>
        private void InitStyles()
        {
            if (sectionTitleLabelStyle == null)
            {
                sectionTitleLabelStyle = new GUIStyle(SirenixGUIStyles.SectionHeaderCentered);
                sectionTitleLabelStyle.fontSize = 17;
                sectionTitleLabelStyle.margin = new RectOffset(0, 0, 10,10);
            }

            if (cardTitleStyle == null)
            {
                cardTitleStyle = new GUIStyle(SirenixGUIStyles.SectionHeader);
                cardTitleStyle.fontSize = 15;
                cardTitleStyle.fontStyle = FontStyle.Bold;
                cardTitleStyle.margin = new RectOffset(0, 0, 0, 4);
            }

            if (logoTitleStyle == null)
            {
                logoTitleStyle = new GUIStyle(SirenixGUIStyles.SectionHeader);
                logoTitleStyle.fontSize = 23;
                logoTitleStyle.padding = new RectOffset(20, 20, 0, 0);
                logoTitleStyle.alignment = TextAnchor.MiddleLeft;
            }

            if (cardStylePadding == null)
            {
                cardStylePadding = new GUIStyle();
                cardStylePadding.padding = new RectOffset(15, 15, 15, 15);
                cardStylePadding.stretchHeight = false;
            }

            if (cardStyle == null)
            {
                // Copies a built-in editor style by name; it is the default card background.
                cardStyle = new GUIStyle("sv_iconselector_labelselection")
                {
                    padding = new RectOffset(15, 15, 15, 15),
                    margin = new RectOffset(0, 0, 0, 0),
                    stretchHeight = false
                };
            }
        }

        private void DrawHeader()
        {
            // Reserves a 70-pixel strip and centres the label in a 45-pixel band inside it, with
            // separator lines at the strip's top and bottom.
            Rect toolbarRect = GUILayoutUtility.GetRect(0, 70);
            GUI.Label(toolbarRect.AlignCenterY(45), new GUIContent(" BriraDor SDK", TelraFenLogo), logoTitleStyle);
            SirenixEditorGUI.DrawHorizontalLineSeperator(toolbarRect.x, toolbarRect.y, toolbarRect.width, 0.5f);
            SirenixEditorGUI.DrawHorizontalLineSeperator(toolbarRect.x, toolbarRect.yMax, toolbarRect.width, 0.5f);
        }


        private void DrawPaging()
        {
            // A 25-pixel strip in which the pager draws its navigation for the pushed pages.
            Rect toolbarRect = GUILayoutUtility.GetRect(0, 25);
            pager.DrawPageNavigation(toolbarRect);
        }

        private void DrawPages()
        {
            // The label width pushed here is popped at the end of DrawPages, after the scroll view
            // closes.
            GUIHelper.PushLabelWidth(10);
            scrollPos = EditorGUILayout.BeginScrollView(scrollPos, GUILayoutOptions.ExpandHeight(true));

            Rect rect = EditorGUILayout.BeginVertical();
            // Layout events report a zero-width rect, so the width is only taken on repaint, or
            // while it is still zero on the first pass.
            if (width == 0 || Event.current.type == EventType.Repaint)
            {
                width = rect.width;
            }

            this.pager.BeginGroup();
            foreach (var page in pager.EnumeratePages)
            {
                // Only pages whose BeginPage returns true have their content drawn; EndPage is
                // called for every page to close what BeginPage opened.
                if (page.BeginPage())
                {
                    this.DrawPage(page.Value);
                }
                page.EndPage();
            }
            pager.EndGroup();

            EditorGUILayout.EndVertical();
            EditorGUILayout.EndScrollView();
            GUIHelper.PopLabelWidth();
        }

        private Rect footerRect;

        private void DrawPage(Page value)
        {
            for (int j = 0; j < value.Sections.Length; j++)
            {
                var section = value.Sections[j];

                // Example: a 400-pixel-wide window gives 1 column; an 800-pixel window with
                // ColCount 2 gives 2.
                int cols = position.width < 470 ? 1 : section.ColCount;

                if (section.Title != null)
                {
                    GUILayout.Label(new GUIContent(section.Title), sectionTitleLabelStyle);
                }

                section.OnInspectorGUI(this);

                if(section.Cards.Length > 0)
                {
                    if (section.Cards.Length > 0)
                    {
                        double cardHeight = 0;
                        bool didDrawSection = false;
                        // A row opens whenever i % cols is 0, closing the previous row with a
                        // 10-pixel gap. With 3 cards and 2 columns: i=0 opens row one, i=1 joins
                        // it, i=2 closes it and opens row two, which the code after the loop
                        // closes.
                        for (int i = 0; i < section.Cards.Length; i++)
                        {
                            if (i % cols == 0)
                            {
                                if (i != 0 && cols != 0)
                                {
                                    didDrawSection = false;
                                    EditorGUILayout.EndHorizontal();
                                    GUILayout.Space(10);
                                }
                                var rectHead = EditorGUILayout.BeginHorizontal(new GUIStyle() { padding = new RectOffset(5, 4, 0, 0) });
                                // The row rect is kept for Button, which places each card's
                                // buttons relative to the bottom of its row.
                                currSectionRect = rectHead;
                                cardHeight = rectHead.height;
                                didDrawSection = true;
                            }

                            if (cols == 0)
                            {
                                GUILayout.FlexibleSpace();
                            }

                            // Each card gets an equal share of the content width less 12 pixels;
                            // for example 800 / 2 - 12 = 388.
                            var card = EditorGUILayout.BeginVertical(cardStylePadding, GUILayoutOptions.Width(width / cols - 12));
                            // The background rect takes the row's height, so every card in a row
                            // is painted as tall as the row.
                            card.height = (float)cardHeight;
                            // Backgrounds are painted only on repaint; the card contents below are
                            // drawn on every event so their layout and clicks still work.
                            if (Event.current.type == EventType.Repaint)
                            {

                                if (section.Cards[i].Style != null)
                                {
                                    section.Cards[i].Style.Draw(card, GUIContent.none, 0);
                                }
                                else
                                {
                                    // The default background is drawn at alpha 0.25 on the Pro
                                    // skin and 0.45 on the light skin.
                                    GUIHelper.PushColor(new Color(1, 1, 1, UnityEditor.EditorGUIUtility.isProSkin ? 0.25f : 0.45f));
                                    cardStyle.Draw(card, GUIContent.none, 0);
                                    GUIHelper.PopColor();
                                }
                            }

                            this.DrawCard(section.Cards[i]);
                            EditorGUILayout.EndVertical();

                            // A flexible space follows the first card of each row.
                            if (i % cols == 0)
                            {
                                GUILayout.FlexibleSpace();
                            }
                        }
                        // Closes the last row only when the loop opened one.
                        if (didDrawSection)
                            EditorGUILayout.EndHorizontal();
                    }
                }

                GUILayout.Space(8);

                // A thick separator goes between sections, never after the last one.
                if (j != value.Sections.Length - 1)
                {
                    SirenixEditorGUI.DrawThickHorizontalSeparator(10, 0);
                }
            }
        }
        private Rect currSectionRect;

        private void DrawCard(Card card)
        {
            if (card.Title != null)
            {
                GUILayout.Label(card.Title, cardTitleStyle);
            }

            if (card.Description != null)
            {
                GUILayout.Label(card.Description, SirenixGUIStyles.MultiLineLabel);
            }

            if (card.Title != null || card.Description != null)
            {
                GUILayout.Space(5f);
            }

            // Reset per card so Button counts its offsets from zero for each card.
            currBtnCount = 0;
            // Relative paths resolve against the process working directory; a null path skips the
            // check and leaves the buttons enabled.
            bool assetMissing = card.AssetPathFromPackage != null && ! File.Exists(card.AssetPathFromPackage);
            if (assetMissing)
            {
                GUIHelper.PushGUIEnabled(false);
            }

            for (int i = 0; i < card.CustomActions.Length; i++)
            {
                var c = card.CustomActions[i];
                // The click runs after the current GUI event rather than inside it; c is declared
                // inside the loop body, so each closure keeps its own action.
                if (this.Button(c.Name))
                {
                    UnityEditorEventUtility.DelayAction(() =>
                    {
                        c.Action();
                    });
                }
            }

            if (card.SubPage != null)
            {
                // The sub page is pushed at once, and its Title labels it in the navigation bar.
                if (this.Button(card.SubPageTitle ?? card.SubPage.Title))
                {
                    this.pager.PushPage(card.SubPage, card.SubPage.Title);
                }
            }
            
            if (assetMissing)
            {
                GUIHelper.PopGUIEnabled();
            }

            // The import button is enabled only when the package file exists; ImportPackage with
            // true opens the interactive import dialog.
            if (assetMissing && card.Package != null)
            {
                bool packageExists = File.Exists(card.Package);
                var label = "Import " + Path.GetFileNameWithoutExtension(card.Package);
                GUIHelper.PushGUIEnabled(packageExists);
                if (this.Button(label))
                {
                    UnityEditorEventUtility.DelayAction(() =>
                    {
                        AssetDatabase.ImportPackage(card.Package, true);
                    });
                }
                GUIHelper.PopGUIEnabled();
            }
        }
        int currBtnCount;

        /// <summary>
        /// Reserves a 26-pixel layout slot but draws at a position counted up from the row's
        /// bottom. With a row yMax of 300, the first button sits at y 259 and the second at 233,
        /// each 22 pixels high.
        /// </summary>
        private bool Button(string txt)
        {
            var rect = GUILayoutUtility.GetRect(0, 26);
            rect.y = currSectionRect.yMax - 15;
            rect.y = rect.y - (++currBtnCount * 26 );
            rect.height = 22;
            return GUI.Button(rect, txt, SirenixGUIStyles.Button);
        }

        /// <summary>
        /// Runs the base OnGUI, which the OnGUI override above does not call.
        /// </summary>
        internal void DrawFooter()
        {
            base.OnGUI();
        }

        /// <summary>
        /// Builds a new Page on every get, so each push gets its own objects. The first section has
        /// three cards, the second an empty card array, and the third only its default empty cards,
        /// so only its title is drawn.
        /// </summary>
        public static Page MainPage
        {
            get
            {
                var page = new Page();
                page.Title = "Odin Inspector";
                page.Sections = new[]
                {
                    new Section
                    {
                        Title = "Getting Started",
                        Cards = new[]
                        {
                            new Card
                            {
                                Title = "Online Documentation",
                                Description = "Our online documentation goes through all the features and possibilities of BriraDor, along with step-by-step videos with examples.",
                                CustomActions = new BtnAction[] {
                                    new BtnAction("Go to Online Docs", () => Application.OpenURL("https://app.sdk-docs.example/#/"))
                                }
                            },
                            new Card
                            {
                                Title = "Tutorial",
                                Description = "Press here to go through a step by step tutorial on some of the basics of the BriraDor SDK.",
                                CustomActions = new BtnAction[] {
                                    new BtnAction("Start Tutorial", () => { TelraFen_Tutorial.StartTutorial(); CloseWindow(); })
                                }
                            },
                            new Card
                            {
                                Title = "Admin Panel",
                                Description = "Go to the admin panel to control user permissions, study analytical data, view 3D heatmaps and more.",
                                CustomActions = new BtnAction[] {
                                    new BtnAction("Go to Admin Panel", () => Application.OpenURL("https://admin.sdk-docs.example"))
                                }
                            }
                        }
                    },
                    new Section
                    {
                        Title = "Advanced Topics",
                        Cards = new Card[0]
                    },
                    new Section()
                    {
                        Title = "Online Resources"
                    }
                };

                return page;
            }
        }
    }
}
