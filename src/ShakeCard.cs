/// <summary>
/// Builds and shares a card for one shake group. Fill or FillLocked sets the localized texts and
/// instantiates an image under m_imageParent, Colorise or ColoriseLocked tints the logo and the
/// marked images, and ClearImages removes images added earlier. Share waits for the end of the
/// frame and captures the card's first child from the screen through Bake. It then logs an
/// analytics event and hands the picture and a localized text to the native share sheet.
/// </summary>
public class ShakeCard : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_itemTitleText;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_itemRecipeText;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_levelText;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_imageParent;
    [UnityEngine.SerializeField]
    private UnityEngine.Material m_validateMaterial;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_liveLogo;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_menuLogo;
    [UnityEngine.SerializeField]
    private UnityEngine.Color m_lockedColor0 = UnityEngine.Color.red;
    [UnityEngine.SerializeField]
    private UnityEngine.Color m_lockedColor1 = UnityEngine.Color.green;
    [UnityEngine.SerializeField]
    private UnityEngine.Color m_lockedColor2 = UnityEngine.Color.blue;

    /// <summary>
    /// Selects the analytics event name in ShareInternal; Shakeopedia sets it to false for its
    /// cards.
    /// </summary>
    public bool m_isNewShake = true;

    public void Share ()
    {
        StartCoroutine (ShareInternal ());
    }

    private System.Collections.IEnumerator ShareInternal ()
    {
        // Capture must wait until the frame is fully rendered, or ReadPixels would read an
        // incomplete screen.
        yield return new UnityEngine.WaitForEndOfFrame ();

        VoxelBusters.NativePlugins.ShareSheet _shareSheet = new VoxelBusters.NativePlugins.ShareSheet ();
        _shareSheet.Text = I2.Loc.ScriptLocalization.Get("Social Copy");
        _shareSheet.URL = "http://share.example/app";
        UnityEngine.Texture2D snapShot = Bake (true);
        // Bake returns null when the card is not fully on screen, and nothing is shared then.
        if (snapShot == null) 
        {
            yield break;
        }
        _shareSheet.AttachImage(snapShot);
        
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("Share:" + (m_isNewShake ? "NewShake" : "Shakeopedia"));
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView ( _shareSheet, FinishedSharing );
        UnityEngine.Object.Destroy (snapShot);
    }

    private void FinishedSharing ( VoxelBusters.NativePlugins.eShareResult _result )
    {
    }

    public void Fill ( int group, int level, UnityEngine.GameObject image )
    {
        // Keys are numbered from 1, so group 0 reads "Shakes/Shake 1".
        m_itemTitleText.text = I2.Loc.ScriptLocalization.Get("Shakes/Shake " + (group+1));
        m_itemRecipeText.text = I2.Loc.ScriptLocalization.Get("Shakes/Recipe " + (group+1));
        // The localized "Level" string is a format pattern that receives the level number.
        m_levelText.text = string.Format (I2.Loc.ScriptLocalization.Get("Level"), level);
        SetImage (image);
    }

    public void FillLocked ( int group, int level, UnityEngine.GameObject image )
    {
        m_itemTitleText.text = I2.Loc.ScriptLocalization.Get("Shakes/Shake Locked");
        m_itemRecipeText.text = string.Format ( I2.Loc.ScriptLocalization.Get("Shakes/Recipe Locked"), level);
        m_levelText.text = string.Format (I2.Loc.ScriptLocalization.Get("Level"), level); 
        SetImage (image);
    }

    public void ClearImages ()
    {
        // Each child is deactivated at once because Destroy only removes it after the current
        // frame update.
        foreach (UnityEngine.Transform _transform in m_imageParent.transform) {
            _transform.gameObject.SetActive (false);
            UnityEngine.Object.Destroy (_transform.gameObject);
        }
    }

    private void SetImage ( UnityEngine.GameObject image )
    {
        // The card gets its own copy, so the passed object itself is not reparented and can be
        // used for other cards.
        UnityEngine.GameObject _obj = UnityEngine.Object.Instantiate (image);
        _obj.SetActive (true);
        _obj.transform.SetParent ( m_imageParent.transform, false );
    }

    public void Colorise ( int group )
    {
        ColoriseLogo (Game.Instance.LevelManager.GetColor2ForGroup (group));
        ColoriseImages (Game.Instance.LevelManager.GetColor0ForGroup(group),
                        Game.Instance.LevelManager.GetColor1ForGroup(group),
                        Game.Instance.LevelManager.GetColor2ForGroup(group));
    }

    public void ColoriseLocked ()
    {
        ColoriseLogo (m_lockedColor2);
        ColoriseImages (m_lockedColor0, m_lockedColor1, m_lockedColor2);
    }

    private void ColoriseLogo ( UnityEngine.Color color )
    {
        m_liveLogo.SetActive (false);
        m_menuLogo.SetActive (true);
        // Tints the second material of the first MeshRenderer found in the card's children.
        gameObject.GetComponentInChildren<UnityEngine.MeshRenderer> ().materials [1].color = color;
    }

    private void ColoriseImages ( UnityEngine.Color color0, UnityEngine.Color color1, UnityEngine.Color color2 )
    {
        foreach (UnityEngine.UI.Image _image in gameObject.GetComponentsInChildren<UnityEngine.UI.Image> ()) 
        {
            // Only images whose material name contains m_validateMaterial's name are tinted; all
            // other images keep their color.
            if ( _image.material == null )
            {
                continue;
            }

            if ( !_image.material.name.Contains ( m_validateMaterial.name ) )
            {
                continue;
            }

            _image.material = null;
            UnityEngine.Color _color = _image.color;

            // Each channel of the image's own color weights one target color: 0 to 0.5 blends from
            // black to the color, and 0.5 to 1 blends from the color to white. For example, r =
            // 0.25 gives half of color0, and r = 0.75 gives color0 halfway to white.
            UnityEngine.Color _coloriseColor0 = UnityEngine.Color.Lerp (UnityEngine.Color.black, color0, UnityEngine.Mathf.Min (_color.r * 2f, 1f));
            _coloriseColor0 = UnityEngine.Color.Lerp (_coloriseColor0, UnityEngine.Color.white, UnityEngine.Mathf.Max (0f, (_color.r - 0.5f) * 2f));

            UnityEngine.Color _coloriseColor1 = UnityEngine.Color.Lerp (UnityEngine.Color.black, color1, UnityEngine.Mathf.Min (_color.g * 2f, 1f));
            _coloriseColor1 = UnityEngine.Color.Lerp (_coloriseColor1, UnityEngine.Color.white, UnityEngine.Mathf.Max (0f, (_color.g - 0.5f) * 2f));

            UnityEngine.Color _coloriseColor2 = UnityEngine.Color.Lerp (UnityEngine.Color.black, color2, UnityEngine.Mathf.Min (_color.b * 2f, 1f));
            _coloriseColor2 = UnityEngine.Color.Lerp (_coloriseColor2, UnityEngine.Color.white, UnityEngine.Mathf.Max (0f, (_color.b - 0.5f) * 2f));
            
            _image.color = _coloriseColor0 + _coloriseColor1 + _coloriseColor2;
        }
    }

    private UnityEngine.Texture2D Bake ( bool resize )
    {
        UnityEngine.Vector3[] _corners = new UnityEngine.Vector3[4];
        transform.GetChild ( 0 ).GetComponent<UnityEngine.RectTransform> ().GetWorldCorners ( _corners );

        UnityEngine.Vector3 _bottomLeft = Game.Instance.UICamera.WorldToScreenPoint ( _corners [ 0 ] );
        UnityEngine.Vector3 _topRight = Game.Instance.UICamera.WorldToScreenPoint ( _corners [ 2 ] );

        // A card that is partly off screen cannot be read in full, so no texture is made.
        if( _bottomLeft.x < 0 || _bottomLeft.y < 0 || _topRight.x > UnityEngine.Screen.width || _topRight.y > UnityEngine.Screen.height )
        {
            return null;
        }

        UnityEngine.Rect _rect = new UnityEngine.Rect ();
        // The rect is inset one pixel on each side; corners at 100,200 and 400,600 give a 298 by
        // 398 texture.
        _rect.min = new UnityEngine.Vector2( _bottomLeft.x + 1, _bottomLeft.y + 1 );
        _rect.max = new UnityEngine.Vector2( _topRight.x - 1, _topRight.y - 1 );
        
        UnityEngine.Texture2D _tex = new UnityEngine.Texture2D ( (int)_rect.width, (int)_rect.height, UnityEngine.TextureFormat.RGB24, false );
        UnityEngine.Rect _readRect = new UnityEngine.Rect ( _rect.xMin, _rect.yMin, _rect.width, _rect.height );
        // ReadPixels copies from the current render target into the texture at 0,0, and Apply
        // uploads the result.
        _tex.ReadPixels ( _readRect, 0, 0 );
        _tex.Apply ();

        if ( resize )
        {
            // The only caller passes true, so shared images are scaled to 512 by 512.
            TextureScale.Bilinear (_tex, 512, 512);
        }

        return _tex;
    }
}
