/*
 * Shows a preview of a set for the import window: a placeholder when the number is incomplete, a
 * loading image while fetching, and then the set's image, name, description and part counts.
 * UpdatePreview builds a "setNo-seqNo" name and starts a coroutine, which starts a worker thread
 * that requests subsets and downloads the preview image. The thread and the coroutine communicate
 * through shared fields. The captured set name is compared with m_SetName at each stage so that
 * results for an outdated name are dropped. On failure the placeholder is shown and the window is
 * asked to show its warning.
 */
using UnityEngine;
using System.Collections;
using System.Threading;
using System;
using System.Net;
using System.Net.Security;

public class SetImport_PreviewArea : MonoBehaviour {
	public Texture2D defaultTexture;
	public Texture2D loadingTexture;
	public Color defaultColor;

	public UITexture m_previewTexture;

	private string m_SetName;

	public UILabel messageLabel;
	public UILabel setNameLabel;
	public UILabel setDescriptionLabel;
	public UILabel setInfoLabel;

	private byte[] m_loadedImgByte;
	private bool m_isCompletedObtainImage;
	private bool m_isSuccess;

	private string m_SetDesc;
	private string m_setPartInfo;

	/// <summary>
	/// Example: "1234" and "1" give "1234-1". If either value is empty the name becomes null and
	/// the coroutine shows the default texture.
	/// </summary>
	public void UpdatePreview(string setNo, string seqNo)
	{
		// To hide WarningMsg
		if (SetImportWindow.Current != null) {
			SetImportWindow.Current.showWarningMsg(false);
		}

		if (string.IsNullOrEmpty(setNo) || string.IsNullOrEmpty(seqNo)) {
			m_SetName = null;
		} else {
			m_SetName = setNo+"-"+seqNo;
		}
		StartCoroutine("UpdatePreview_CO");
	}

	/// <summary>
	/// Resets the shared result flags before a new fetch. An older coroutine that is still running
	/// stops on its next frame, because m_SetName no longer matches its captured name.
	/// </summary>
	IEnumerator UpdatePreview_CO()
	{
		// clear image
		m_loadedImgByte = null;
		m_isCompletedObtainImage = false;
		m_isSuccess = false;

		if (string.IsNullOrEmpty(m_SetName)) {
			UpdateTexture(defaultTexture);
			yield break;
		}

		// show loading image
		UpdateTexture(loadingTexture);
		// Two frames pass so the loading state is drawn before the thread starts.
		yield return null;
		yield return null;


		// start thread
		string setName = m_SetName;
		Thread thread = new Thread(() =>{ ObtainSetInfo_Thread(setName); });
		thread.Start ();

		// update loaded image
		while(true) {
			// if setName is changed, stop
			if(m_SetName != setName) {
				yield break;
			}

			// if this instance is destroyed, stop
			if (this.gameObject == null) {
				yield break;
			}

			yield return null;

			// if thread finshed
			if(m_SetName == setName && m_isCompletedObtainImage) {
				// LoadImage resizes the 2x2 starting texture to the decoded image size. The byte
				// buffer is then released.
				if(m_loadedImgByte != null && m_isSuccess) {
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(m_loadedImgByte);
					UpdateTexture(texture);
					m_loadedImgByte = null;
				}
				else {
					UpdateTexture(defaultTexture);

					// To show WarningMsg
					if (SetImportWindow.Current != null) {
						SetImportWindow.Current.showWarningMsg(true);
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Runs off the main thread and blocks on the subsets request and the image download. It sets
	/// m_isCompletedObtainImage after the data fields, and the coroutine polls that flag. If the
	/// name changed during a request, it returns without setting the flag.
	/// </summary>
	private void ObtainSetInfo_Thread(string setName)
	{
		SimpleBLSubsetsResDT[] resDT = PriviNexAPIForStudio.Instance.requestSubsets (BLItemType.SET, setName);

		if(setName != m_SetName) {
			return;
		}

		if (resDT != null && resDT.Length > 0 && resDT [0].parts != null && resDT[0].parts.Length > 0) {

			// set description
			m_SetDesc =  resDT[0].name;

			// set part count, minifigs count
			int minifigsCount = 0;
			int partCount = 0;

			// Each entry's quantity is added to minifigs when its type is "minifig" in any letter
			// case, and to parts otherwise. Example: entries of 2 minifigs, 10 bricks and 5 bricks
			// give "15 Parts, 2 Minifigs, " followed by the release year.
			foreach(BLSubsetsDT set in resDT[0].parts) {
				foreach(SimpleBLSubsetEntryDT entry in set.entries) {
					if(entry.item.type.ToLower().Equals("minifig")) {
						minifigsCount += entry.quantity;
					}
					else {
						partCount += entry.quantity;
					}
				}
			}
			m_setPartInfo = "" + partCount+" Parts, "+minifigsCount+" Minifigs, "+ resDT[0].releaseYear;


			// set preview image
			byte[] loadedImgByte = getPreviewImageInBytes(resDT[0].previewImage);

			if(setName != m_SetName) {
				return;
			}

			m_loadedImgByte = loadedImgByte;
			m_isSuccess = true;
		} else {
			m_loadedImgByte = null;
		}

		m_isCompletedObtainImage = true;
	}

	/// <summary>
	/// Chooses the label state by comparing the texture reference with defaultTexture and
	/// loadingTexture. Any other texture is treated as a loaded set image, and the labels are
	/// filled from the fields the thread wrote.
	/// </summary>
	private void UpdateTexture(Texture2D texture)
	{
		// reload previewTexture
		if(m_previewTexture == null) {
			m_previewTexture = transform.Find("PreviewImage").GetComponent<UITexture>();
		}

		// set color and label text
		if(texture == defaultTexture) {
			m_previewTexture.color = defaultColor;
			messageLabel.text = "Enter a vaild set number";
			messageLabel.gameObject.SetActive(true);
			setNameLabel.gameObject.SetActive(false);
			setInfoLabel.gameObject.SetActive(false);
			setDescriptionLabel.gameObject.SetActive(false);
			
		}else if(texture == loadingTexture) {
			m_previewTexture.color = Color.white;
			messageLabel.text = "Loading set info...";
			messageLabel.gameObject.SetActive(true);
			setNameLabel.gameObject.SetActive(false);
			setInfoLabel.gameObject.SetActive(false);
		}else {
			setNameLabel.text = m_SetName;
			setDescriptionLabel.text = m_SetDesc;
			setInfoLabel.text = m_setPartInfo;
			messageLabel.gameObject.SetActive(false);
			setNameLabel.gameObject.SetActive(true);
			setInfoLabel.gameObject.SetActive(true);
			setDescriptionLabel.gameObject.SetActive(true);
			m_previewTexture.color = Color.white;
		}

		// set preview image
		try {
			m_previewTexture.mainTexture = texture;
		} catch(Exception e) {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Prefixes "https:" to the given address, so it expects a scheme-relative URL that starts with
	/// "//". Returns null after logging if the download throws.
	/// </summary>
	public byte[] getPreviewImageInBytes(string previewURL) {
		string url = "https:" + previewURL;

		System.Net.WebClient client = new System.Net.WebClient();

		// Sets the process-wide certificate callback so that only certificates with no policy
		// errors are accepted.
		ServicePointManager.ServerCertificateValidationCallback = (
			(sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
			);

		try {
			byte[] bytes = client.DownloadData(url);
			return bytes;
		}catch(Exception e) {
			Debug.LogError(e.Message);
		}
		return null;
	}
}
