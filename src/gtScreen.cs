/*
 * Sorts the current screen into a scale band and derives UI scale factors and a virtual screen
 * size from resolution thresholds held on the game manager. Every method first resolves the
 * gtGameManager through its Instance, or by searching the scene when Instance is unset, and falls
 * back to a fixed default when neither yields one. GetScreenScale compares Screen.width and
 * Screen.height against the four threshold getters, which swap the stored x and y in portrait.
 * ScreenScaleFactor and GetVirtualScreenSize branch on that band, and GetVirtualScreenScaleFactor
 * combines both of them.
 */
using System;

using UnityEngine;

using pellaNo.Manager;


public static class gtScreen
{
  /// <summary>
  /// Bands chosen by GetScreenScale from the 1x and 2x minimum and maximum resolutions.
  /// </summary>
  public enum ScreenScales
  {
    BelowOneX,
    OneX,
    TwoX,
    InBetween,
    Above2x,
    Unknown,
  }

  public enum ScaleFixTypes
  {
    ScaleDown1x,
    ScaleUp1x,
    ScaleDown2x,
  }


  /********************************************************************************//**
  * Returns the current screen scale.
  ************************************************************************************/
  public static ScreenScales GetScreenScale()
  {
    // The scene search is a fallback for calls made before Instance is assigned; with no manager
    // at all the screen is treated as 1x.
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return ScreenScales.OneX;


    Vector2 res1xMax = Get1xMax();
    Vector2 res2xMin = Get2xMin();
    Vector2 res2xMax = Get2xMax();
    Vector2 res1xMin = Get1xMin();


    // Falling below the 1x minimum on either axis is enough for BelowOneX, while OneX needs both
    // axes within the 1x maximum; a screen over the 1x maximum on one axis but under the 2x
    // minimum on the other falls through to InBetween. Example with 1x max 1024x768, 2x min
    // 1600x1200 and 2x max 2048x1536: 1920x1200 passes both 2x minimums and stays within the 2x
    // maximum, so it is TwoX when 2x assets are enabled.
    if (Screen.width < res1xMin.x || Screen.height < res1xMin.y)
      return ScreenScales.BelowOneX;
    else if (Screen.width <= res1xMax.x && Screen.height <= res1xMax.y)
      return ScreenScales.OneX;
    else if (Screen.width >= res2xMin.x && Screen.height >= res2xMin.y)
    {
      // With 2x assets disabled, even screens past the 2x minimum are reported as InBetween, so
      // they are scaled by the in-between path instead.
      if (CustomAndroidUtils.Use2xAssets())
      {
        if (Screen.width <= res2xMax.x && Screen.height <= res2xMax.y)
          return ScreenScales.TwoX;
        else
          return ScreenScales.Above2x;
      }
      else
        return ScreenScales.InBetween;
    }
    else
      return ScreenScales.InBetween;
  }

  /********************************************************************************//**
  * Returns the whether to use 2x assets or not.
  ************************************************************************************/
  public static bool Use2xAssets()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return false;

    // GetScreenScale yields TwoX or Above2x only when this same check passes, so this early return
    // mainly covers the InBetween case below.
    if (!CustomAndroidUtils.Use2xAssets())
      return false;

    // InBetween counts as 2x only when the manager's in-between fix is ScaleDown2x.
    return (GetScreenScale() == ScreenScales.TwoX || 
      GetScreenScale() == ScreenScales.Above2x ||
      (GetScreenScale() == ScreenScales.InBetween && gameManager.inBetweenScaleFix == ScaleFixTypes.ScaleDown2x));
  }


  /********************************************************************************//**
  * Returns the current Screen scale factor relative to a 1x or 2x screen.
  * 
  * The factors can be a floating point factor if there is an in between that then
  * adjust it's ui accordingly or a value that is 1 for 1x screens and 2 for 2x screens.
  ************************************************************************************/
  public static float ScreenScaleFactor( bool screenSpace = true, 
                                          bool useWidth = true,
                                          bool useHeight = true )
  {
    // OneX and TwoX return fixed factors, so screenSpace, useWidth and useHeight only matter in
    // the other bands.
    ScreenScales screenScale = GetScreenScale();
    if (screenScale == ScreenScales.OneX)
      return 1.0f;
    else if (screenScale == ScreenScales.TwoX)
      return 2.0f;
    else if (screenScale == ScreenScales.BelowOneX)
    {
      gtGameManager gameManager = null;
      if (!gtGameManager.Instance)
        gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
      else
        gameManager = gtGameManager.Instance;
      if (!gameManager)
        return 1.0f;

      float factor = 1.0f;

      Vector2 res1xMin = Get1xMin();

      // The threshold tests below always use the real screen size; only the ratios use the virtual
      // size when screenSpace is false.
      Vector2 ScreenValues = new Vector2( (float)Screen.width, 
                                          (float)Screen.height );
      if (!screenSpace)
      {
        factor = 1f;
        ScreenValues = GetVirtualScreenSize();
      }

      float heightVal = 0.0f;
      float widthVal = 0.0f;
      // An axis contributes only if it is enabled and actually under the 1x minimum, otherwise it
      // stays 0.
      if (useHeight && res1xMin.y > Screen.height)
        heightVal = ScreenValues.y/res1xMin.y;
      if (useWidth && res1xMin.x > Screen.width)
        widthVal = ScreenValues.x/res1xMin.x;

      // With both axes enabled, the only axis that is under the minimum wins; when both are, the
      // smaller ratio wins. Example with a 1x minimum of 800x600: a 640x600 screen gives widthVal
      // 0.8 and heightVal 0, so the factor is 0.8.
      if (useHeight && useWidth)
      {
        if (heightVal != 0 && widthVal == 0)
          factor = heightVal;
        else if (heightVal == 0 && widthVal != 0)
          factor = widthVal;
        else
          factor *= Mathf.Min(heightVal, widthVal);
      }
      else if (heightVal+widthVal != 0)
        factor = heightVal+widthVal;

      return factor;
    }
    else if (screenScale == ScreenScales.InBetween)
    {
      gtGameManager gameManager = null;
      if (!gtGameManager.Instance)
        gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
      else
        gameManager = gtGameManager.Instance;
      if (!gameManager)
        return 1.0f;

      float factor = 1.0f;

      Vector2 res1xMax = Get1xMax();
      Vector2 res2xMin = Get2xMin();
      Vector2 res2xMax = Get2xMax();

      Vector2 ScreenValues = new Vector2( (float)Screen.width, 
                                          (float)Screen.height );
      if (!screenSpace)
        ScreenValues = GetVirtualScreenSize();

      float heightVal = 0.0f;
      float widthVal = 0.0f;
      // Each axis maps linearly from 1 at the 1x maximum to 2 at the 2x minimum. Example with 1x
      // max 1024x768 and 2x min 1600x1200: a 1312x984 screen gives (1312-1024)/576 = 0.5 and
      // (984-768)/432 = 0.5.
      if (useHeight && res1xMax.y < Screen.height)
        heightVal = (ScreenValues.y-res1xMax.y)/(res2xMin.y-res1xMax.y);
      if (useWidth && res1xMax.x < Screen.width)
        widthVal = (ScreenValues.x-res1xMax.x)/(res2xMin.x-res1xMax.x);

      // Two enabled axes are averaged, so the example above yields 1 + 0.5 = 1.5.
      if (useHeight && useWidth)
        factor += (heightVal+widthVal)/2;
      else
        factor += heightVal+widthVal;

      // The clamp to 1..2 is skipped only when the screen reaches the 2x maximum on both axes,
      // which can happen here when 2x assets are disabled.
      if (Screen.width >= res2xMax.x && Screen.height >= res2xMax.y)
        return factor;
      else
        return Mathf.Clamp(factor, 1f, 2f);
    }
    else
    {
      // Covers Above2x and any other band, scaling up from a base of 2.
      gtGameManager gameManager = null;
      if (!gtGameManager.Instance)
        gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
      else
        gameManager = gtGameManager.Instance;

      if (!gameManager)
        return 2.0f;

      float factor = 2.0f;

      Vector2 res2xMax = Get2xMax();

      Vector2 ScreenValues = new Vector2( (float)Screen.width, 
                                          (float)Screen.height );
      if (!screenSpace)
        ScreenValues = GetVirtualScreenSize();

      float heightVal = 0.0f;
      float widthVal = 0.0f;
      if (useHeight && res2xMax.y < Screen.height)
        heightVal = (ScreenValues.y)/res2xMax.y;
      if (useWidth && res2xMax.x < Screen.width)
        widthVal = (ScreenValues.x)/res2xMax.x;

      // With both axes enabled the ratios are used even when an axis is under the 2x maximum.
      // Example with a 2x maximum of 2048x1536 and a 2560x1600 screen: min(1600/1536, 2560/2048)
      // is about 1.042, giving about 2.083.
      if (useHeight && useWidth)
        factor *= Mathf.Min(ScreenValues.y/res2xMax.y, 
                            ScreenValues.x/res2xMax.x);
      else if (heightVal+widthVal != 0)
        factor *= heightVal+widthVal;

      return factor;
    }
  }


  /// <summary>
  /// The manager's thresholds are read as width by height; in portrait the pair is swapped so x is
  /// still compared with Screen.width. The same rule holds for the three getters below, and each
  /// returns zero when no manager exists.
  /// </summary>
  public static Vector2 Get1xMin()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return Vector2.zero;

    if (Screen.width < Screen.height)
      return new Vector2(gameManager.min1x.y, gameManager.min1x.x);
    else
      return new Vector2(gameManager.min1x.x, gameManager.min1x.y);
  }

  public static Vector2 Get1xMax()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return Vector2.zero;

    if (Screen.width < Screen.height)
      return new Vector2(gameManager.max1x.y, gameManager.max1x.x);
    else
      return new Vector2(gameManager.max1x.x, gameManager.max1x.y);
  }

  public static Vector2 Get2xMin()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return Vector2.zero;

    if (Screen.width < Screen.height)
      return new Vector2(gameManager.min2x.y, gameManager.min2x.x);
    else
      return new Vector2(gameManager.min2x.x, gameManager.min2x.y);
  }

  public static Vector2 Get2xMax()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return Vector2.zero;

    if (Screen.width < Screen.height)
      return new Vector2(gameManager.max2x.y, gameManager.max2x.x);
    else
      return new Vector2(gameManager.max2x.x, gameManager.max2x.y);
  }


  /********************************************************************************//**
  * Returns the Virtual Screen Size.
  * 
  * This is usually the same as the Screen.width and Screen.height unless the 
  * reported screen scale is below a 1x screen, where it will calculate a virtual
  * size with the aspect of the min 1x screen size.
  * 
  * When the screen scale is InBetween and the game is using ScaleDown2x, the
  * virtual screen size is based on the min 2x screen height plus the extra
  * offset; otherwise it is based on the max 1x screen height.
  * 
  * When the screen scale is Above2x, then the virtual screensize is based on the 
  * max 2x screen height.
  ************************************************************************************/
  public static Vector2 GetVirtualScreenSize()
  {
    gtGameManager gameManager = null;
    if (!gtGameManager.Instance)
      gameManager = UnityEngine.Object.FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
    else
      gameManager = gtGameManager.Instance;
    if (!gameManager)
      return Vector2.zero;

    Vector2 virtualScreenSize = new Vector2((float)Screen.width, 
                                            (float)Screen.height);

    // Each GetScreenScale call re-resolves the manager and rereads the thresholds; the OneX and
    // TwoX bands keep the real screen size.
    if (GetScreenScale() == ScreenScales.BelowOneX)
    {
      Vector2 Min1x = Get1xMin();

      // The multiplier fits the 1x-minimum aspect inside the screen. Example with a 1x minimum of
      // 800x600 and a 640x600 screen: min(0.8, 1) = 0.8, giving 640x480.
      float multiplier = Mathf.Min(Screen.width/Min1x.x, Screen.height/Min1x.y);
      virtualScreenSize = new Vector2( Min1x.x*multiplier, 
                                       Min1x.y*multiplier );
    }
    else if (GetScreenScale() == ScreenScales.InBetween)
    {
      // In the two branches below, the height is pinned to a threshold height and the width
      // follows the screen's own aspect ratio.
      float currentFactor = (float)Screen.width / (float)Screen.height;
      if (gameManager.inBetweenScaleFix == ScaleFixTypes.ScaleDown2x)
      {
        Vector2 res2xMin = Get2xMin();
        // Example with a 2x minimum height of 1200 and a 1312x984 screen (aspect about 1.333):
        // without extra offset this gives 1600x1200.
        virtualScreenSize = new Vector2( res2xMin.y * currentFactor, 
                                          res2xMin.y);
        // The extra offset is added to the height and scaled by the aspect for the width, so the
        // aspect ratio is kept.
        virtualScreenSize.x += gameManager.inBetweenExtraOffset*currentFactor;
        virtualScreenSize.y += gameManager.inBetweenExtraOffset;
      }
      else
      {
        Vector2 res1xMax = Get1xMax();
        virtualScreenSize = new Vector2( res1xMax.y * currentFactor, 
                                          res1xMax.y);
      }
    }
    else if (GetScreenScale() == ScreenScales.Above2x)
    {
      float currentFactor = (float)Screen.width / (float)Screen.height;
      Vector2 res2xMax = Get2xMax();
      virtualScreenSize = new Vector2( res2xMax.y * currentFactor, 
                                        res2xMax.y);
    }

    return virtualScreenSize;
  }

  public static float GetVirtualScreenScaleFactor(bool useWidth = true,
                                                  bool useHeight = true)
  {
    Vector2 virtualScreenSize = GetVirtualScreenSize();

    // Ratio of virtual to real size per axis; a disabled axis is set to the neutral 1 before the
    // two are averaged.
    float xFactor = virtualScreenSize.x / Screen.width;
    float yFactor = virtualScreenSize.y / Screen.height;

    if (!useWidth)
      xFactor = 1.0f;
    if (!useHeight)
      yFactor = 1.0f;

    float factor = (xFactor+yFactor)/2.0f;


    // In the OneX and TwoX bands both ScreenScaleFactor calls return the same fixed value, so the
    // result reduces to the averaged virtual ratio.
    return ScreenScaleFactor(true, useWidth, useHeight) * factor / 
            ScreenScaleFactor(false, useWidth, useHeight);
  }

}
