using System.IO;
using BriraDor.Unity.Elements.Runtime.Course;
using UnityEditor;
using UnityEngine;

namespace BriraDor.Unity.Elements.Editor
{
    public class PreviewWindow : EditorWindow
    {
        public Camera sceneCam;
        public Texture menuSpaceTexture;
        public Runtime.Settings.AuthoringSettings TelraFenSettings;
        private RenderTexture previewTexture;
        private Texture2D camTexture;

        private float mobileRatio;
        private float desktopRatio;
        private float ratio;
        private float height;
        private bool isMobile;

        private float referenceDesktopRatio = 1.77778f; // 16:9 ratio
        private float referenceHeightDesktop = 1080f; // Reference height for the desktop
        private int referenceWidthMobile = 320; // Reference width for the mobile
        private int fixedDesktopMenuWidth = 400; // Fixed width for the desktop menu
        private int fixedMobileMenuHeight = 348; // Fixed height for the mobile menu
        private int fixedMobileFooterHeight = 48; // Fixed height for the mobile footer

        public static void ShowWindow(string titleWindow, Camera cam, bool mobile)
        {
            var window = GetWindow<PreviewWindow>(titleWindow);

            window.mobileRatio = window.TelraFenSettings.PhoneRatio();
            window.desktopRatio = window.TelraFenSettings.DesktopRatio();

            window.sceneCam = cam;
            window.isMobile = mobile;

            if (!mobile)
            {
                // Calculate the dynamic menu width based on the aspect ratio and height
                window.ratio = window.desktopRatio;
                window.height = 640;

                // Logarithmic interpolation for width to keep the layout better centered
                float logRatio = Mathf.Log(window.ratio * window.height / (window.referenceDesktopRatio * window.referenceHeightDesktop), 2);
                float logHeight = Mathf.Log(window.height / window.referenceHeightDesktop, 2);

                // Averaging the two logs takes the geometric mean of the width scale and the
                // height scale.
                float combinedLog = Mathf.Lerp(logRatio, logHeight, 0.5f);
                float scaleFactor = Mathf.Pow(2, combinedLog);

                // Compute menu width
                float menuWidth = window.fixedDesktopMenuWidth * scaleFactor;

                // Compute the screenspace camera rect
                float screenspaceWidth = (window.ratio * window.height - menuWidth) / (window.ratio * window.height);
                // The camera rect starts at the menu's share of the width, so the scene begins
                // right of the menu; the width stays 1 and the viewport is clipped at the right
                // edge.
                float screenspaceX = Mathf.Abs(1 - screenspaceWidth);

                Rect sceneViewRect = new Rect(screenspaceX, 0, 1, 1); // Full width and height for the scene view

                window.sceneCam.rect = sceneViewRect;
            }
            else
            {
                window.ratio = window.mobileRatio;
                // Height follows from the fixed reference width, so the mobile preview is always
                // referenceWidthMobile pixels wide.
                window.height = window.referenceWidthMobile / window.ratio; // Maintain the aspect ratio for mobile

                // Calculate the screenspace camera rect
                Rect sceneViewRect = new Rect(0, (window.fixedMobileMenuHeight - window.fixedMobileFooterHeight) / window.height, 1, 1);

                window.sceneCam.rect = sceneViewRect;
            }

            window.maxSize = new Vector2(window.ratio * window.height, window.height);
            // Min and max size are equal so the window cannot be resized away from the rendered
            // texture size.
            window.minSize = window.maxSize;

            // A window that is already open lets go of its previous textures first.
            if (window.previewTexture != null) { DestroyImmediate(window.previewTexture); DestroyImmediate(window.camTexture); }

            // The texture width truncates height before multiplying and again after, matching the
            // width used in OnGUI so the captured image fills the drawn rect.
            window.previewTexture = new RenderTexture((int)(window.ratio * (int)window.height), (int)window.height, 16, RenderTextureFormat.ARGB32);
            window.previewTexture.Create();
            cam.targetTexture = window.previewTexture;

            // Hide proctoring anchors to prevent them from interfering with the preview
            var room = FindObjectOfType<CourseRoom>();
            if (room != null)
            {
                if (room.proctoringAnchorObj != null)
                    room.proctoringAnchorObj.SetActive(false);

                if (room.stepAttachmentsAnchorObj != null)
                    room.stepAttachmentsAnchorObj.SetActive(false);

                if (room.stepInformationAnchorObj != null)
                    room.stepInformationAnchorObj.SetActive(false);
            }

            // Render preview
            cam.Render();

            // Restore proctoring anchors
            if (room != null)
            {
                if (room.proctoringAnchorObj != null)
                    room.proctoringAnchorObj.SetActive(true);

                if (room.stepAttachmentsAnchorObj != null)
                    room.stepAttachmentsAnchorObj.SetActive(true);

                if (room.stepInformationAnchorObj != null)
                    room.stepInformationAnchorObj.SetActive(true);
            }

            // ReadPixels copies from the active render texture, so it must be set first; the
            // pixels are kept in camTexture because the camera is not rendered again.
            RenderTexture.active = window.previewTexture;
            window.camTexture = new Texture2D(window.previewTexture.width, window.previewTexture.height, TextureFormat.RGB24, false);
            window.camTexture.ReadPixels(new Rect(0, 0, window.previewTexture.width, window.previewTexture.height), 0, 0);
            window.camTexture.Apply();
        }

        private void OnGUI()
        {
            EditorGUI.DrawPreviewTexture(new Rect(0, 0, (int)(ratio * (int)height), (int)height), camTexture);

            if (isMobile)
            {
                EditorGUI.DrawPreviewTexture(new Rect(0,
                    height - (((height * ratio * fixedMobileMenuHeight) / referenceWidthMobile)),
                    (int)(ratio * (int)height),
                    ((height * ratio * fixedMobileMenuHeight) / referenceWidthMobile)),
                    menuSpaceTexture);
            }
            else
            {
                // Logarithmic interpolation for width to keep the layout better centered
                float logRatio = Mathf.Log(ratio * height / (referenceDesktopRatio * referenceHeightDesktop), 2);
                float logHeight = Mathf.Log(height / referenceHeightDesktop, 2);

                float combinedLog = Mathf.Lerp(logRatio, logHeight, 0.5f);
                float scaleFactor = Mathf.Pow(2, combinedLog);

                EditorGUI.DrawPreviewTexture(new Rect(0, 0, scaleFactor * fixedDesktopMenuWidth, (int)height), menuSpaceTexture);
            }
        }

        private void OnDestroy()
        {
            // Restores the full viewport and detaches the preview texture before it and the
            // captured image are destroyed, so the scene camera renders normally again.
            Rect rect = new Rect(0, 0, 1, 1);
            sceneCam.rect = rect;
            sceneCam.targetTexture = null;
            DestroyImmediate(previewTexture);
            DestroyImmediate(camTexture);
        }

        private void OnLostFocus()
        {
            // Losing focus tears the preview down, because the camera is only restored in
            // OnDestroy.
            OnDestroy();
            Close();
        }
    }
}
