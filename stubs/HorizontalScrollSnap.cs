// Stand-in for the Unity UI Extensions pager HorizontalScrollSnap (UnityEngine.UI.Extensions):
// the host scrolls to a page (GoToScreen, the "scroll N" command); each frame the pages (children
// of the content, the first child) are laid side by side one page width apart and the content is
// moved so that the current page is on screen.
namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [SerializeField]
        private float m_pageWidth = 1920f;

        private int m_currentScreen;

        /// <summary>The page on screen, 0 for the first.</summary>
        public int CurrentScreen()
        {
            return m_currentScreen;
        }

        public void GoToScreen(int screenIndex)
        {
            int pages = transform.childCount > 0 ? transform.GetChild(0).childCount : 0;
            m_currentScreen = screenIndex < 0 ? 0 : (screenIndex >= pages ? (pages > 0 ? pages - 1 : 0) : screenIndex);
        }

        private void Update()
        {
            if (transform.childCount == 0) return;
            Transform content = transform.GetChild(0);
            for (int i = 0; i < content.childCount; i++)
            {
                Transform page = content.GetChild(i);
                Vector3 position = page.localPosition;
                position.x = i * m_pageWidth;
                page.localPosition = position;
            }
            Vector3 contentPosition = content.localPosition;
            contentPosition.x = -m_currentScreen * m_pageWidth;
            content.localPosition = contentPosition;
        }
    }
}
