/*
 * Each LateUpdate, places this rect at x 0 and y = -(curve height / 2) * scale, so 200 and 1.5
 * give -150.
 */
using UnityEngine;

public class WhitePartFollowCurve : MonoBehaviour
{
    public RectTransform curveTransform;

    void LateUpdate()
    {
        (this.transform as RectTransform).anchoredPosition = new Vector2(0, -(curveTransform.sizeDelta.y / 2) * curveTransform.localScale.y );
    }
}
