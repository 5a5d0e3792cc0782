/*
 * Drives the download progress view: the caller sets the total size in MB, then reports progress
 * as a fraction from 0 to 1.
 */
using TMPro;
using UnityEngine;

public class ExhibitionLoadingWindow : MonoBehaviour
{
    [SerializeField] GameObject DownloadingProgress;
    [SerializeField] GameObject LoadingLabel;
    [SerializeField] TMP_Text _percentText;
    [SerializeField] TMP_Text _sizeText;

    float _totalSize;

    public void CloseWindow()
    {
        SetActiveDownloadProgress(false);
        SetActiveLoadingLabel(false);
        // The total is reset to 0, so SetTotalSize must be called before the next progress update.
        _totalSize = 0;
    }

    public void SetActiveDownloadProgress(bool active)
    {
        DownloadingProgress.SetActive(active);
    }

    public void SetActiveLoadingLabel(bool active)
    {
        LoadingLabel.SetActive(active);
    }

    public void SetTotalSize(float sizeMB)
    {
        _totalSize = sizeMB;
    }

    public void UpdateDownloadingTexts(float percent)
    {
        // Example: percent 0.456 with a 120 MB total shows "45%" (truncated) and "54.7 / 120.0
        // MB".
        _percentText.text = string.Format("{0}%", (int)(percent * 100));
        _sizeText.text = string.Format("{0:0.0} / {1:0.0} MB", _totalSize * percent, _totalSize);
    }
}
