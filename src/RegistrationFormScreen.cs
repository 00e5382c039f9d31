/*
 * Checks the license at startup and, if valid, looks for an update before opening the Menu scene.
 * StartUpdate reads the local version and asks the update server for a download path; the
 * installer is downloaded with a WebClient and renamed to Data/setup.exe, and a batch file that
 * runs every .exe in Data is prepared. The flags isUpdateProcessStarted, isUpdateProcess and
 * readyToInstall tie the callbacks to Update. Update waits until the update is no longer running,
 * then offers to install or loads the menu. A second request gets a news item for the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Directory = System.IO.Directory;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using File = System.IO.File;
using IEnumerator = System.Collections.IEnumerator;
using Math = System.Math;
using Random = System.Random;
using Uri = System.Uri;
using XMLSystem.Settings;


/// <summary>
/// Регистрация
/// </summary>
public class RegistrationFormScreen : MonoBehaviour
{
	/// <summary>
	/// Set once StartUpdate begins; Update does nothing before that.
	/// </summary>
	private bool isUpdateProcessStarted = false;
	/// <summary>
	/// Set while a version check or download is pending. Cleared by a request error, an out-of-date
	/// reply, the end of a download, or when installers are already waiting.
	/// </summary>
	private bool isUpdateProcess = false;
	private bool readyToInstall = false;
	
	[SerializeField]
	private ProgressBar progressBar;
	[SerializeField]
	private GameObject MessageBoxInstalUpdate;
	
	public bool IsRaldetecBuild = true;
	
	public static bool RegistrationIsOK { get; private set; }
	
 
	public GameObject loadingText;
	public GameObject form;
	public InputField textField;
	
	public GameObject MessageBox;
	public GameObject MessageBoxError;
	public static string statustext = "";
	public bool CheckInEditor = false;


	void Start()
	{
		var o = new SecurityEVDEVAN.TSecurityEVDEVAN();
		o.Initialize("");
		if (o.IsValid())
		{
			RegistrationIsOK = true;
			RegistrationFormScreen.statustext = "";
			o.Dispose();
			SecurityEVDEVAN.Debug.Clear();
			StartUpdate();
		}
		else
		{
			RegistrationIsOK = false;
			// Shows every collected error code, e.g. "License error. code(3, 7)", and opens the
			// form for entering a key.
			RegistrationFormScreen.statustext = "License error. code(" + String.Join(", ",
				                                    SecurityEVDEVAN.Debug.errorCodes.ConvertAll(val => val.ToString()).ToArray()) +
			                                    ")";
			MessageBoxError.transform.Find("Form/MessageText").GetComponent<Text>().text = RegistrationFormScreen.statustext;
			MessageBoxError.SetActive(true);
			SecurityEVDEVAN.Debug.UploadToFile();
			loadingText.SetActive(false);
			form.SetActive(true);

			o.Dispose();
		}
	}

	internal void StartUpdate()
	{
		
		// When the setting is off, the menu opens at once and the flags stay unset, so Update
		// stays idle.
		if (!XMLSettings.GetValueWithAdd<bool>("CheckUpdateOnStart", true))
		{
			OnSkipUpdateClick();
			return;
		}
		
		if (isUpdateProcess)
		{
			Debug.Log("Updating is processed");
			return;
		}
		else
		{
			isUpdateProcessStarted = true;
			isUpdateProcess = true;
		}

		string version = "0.0";
		// Without a version file the server is asked about version "0.0".
		if (File.Exists("Data/setup.exe.ver"))
			version = File.ReadAllText("Data/setup.exe.ver");
		
		// Installers already in Data set readyToInstall before any request, so no new download is
		// started.
		CheckNewFilesAndSetup();

		string update_server_url = XMLSettings.GetValueWithAdd<string>("update_server_url", "203.0.113.10");
		// A host without a port gets 8080, e.g. "host" becomes "host:8080".
		if (!update_server_url.Contains(":")) update_server_url += ":8080";
		
		string query = "http://" + update_server_url + "/getver.php?ver=" + version + "&type=" + (IsRaldetecBuild? "g": "u");

		if (!readyToInstall)
		{
			Debug.Log("Get new version...");
			StartCoroutine(GetRequest(query,
				answ_url =>
				{
					Debug.Log(answ_url);
					// Any other reply is a path on the server: "files\setup.exe" becomes
					// "/files/setup.exe".
					if (answ_url != "VERSION OUT OF DATE")
					{
						answ_url = answ_url.Replace("\\", "/");
						if (!answ_url.StartsWith("/"))
							answ_url = "/" + answ_url;
						DownloadFile("http://" + update_server_url + answ_url);

						if (!Directory.Exists("Data"))
							Directory.CreateDirectory("Data");
						File.WriteAllText("Data/setup.exe.nver", version);
					}
					else
					{
						isUpdateProcess = false;
					}
				}));
			
			var infoQuery = "http://" + update_server_url + "/getinfo.php?ver=" + version + "&type=" + (IsRaldetecBuild? "g": "u");
			// This request is started on MainController.Instance rather than on this component.
			MainController.Instance.StartCoroutine(
				GetRequest(
					infoQuery,
					info_answer =>
					{
						Debug.Log("getinfo " + info_answer);
						if (!string.IsNullOrEmpty(info_answer))
						{
							// The reply is split at ">>" into an id and a text; they reach Menu
							// only if the id differs from the one in PlayerPrefs under "Info".
							string id = info_answer.Before(">>");

							if (!PlayerPrefs.HasKey("Info") || PlayerPrefs.GetString("Info") != id)
							{
								Menu.newInfoID = id;
								Menu.newInfo = info_answer.After(">>");
							}
						}
					}));
		}
		else
		{
			isUpdateProcess = false;
			
			var infoQuery = "http://" + update_server_url + "/getinfo.php?ver=" + version + "&type=" + (IsRaldetecBuild? "g": "u");
			StartCoroutine(
				GetRequest(
					infoQuery,
					info_answer =>
					{
						Debug.Log("getinfo " + info_answer);
						if (!string.IsNullOrEmpty(info_answer))
						{
							string id = info_answer.Before(">>");

							if (!PlayerPrefs.HasKey("Info") || PlayerPrefs.GetString("Info") != id)
							{
								Menu.newInfoID = id;
								Menu.newInfo = info_answer.After(">>");
							}
						}
					}));
			
		}
	}

	/// <summary>
	/// Runs a GET and passes the body to answer only on success. On a connection or protocol error,
	/// it logs the last URI segment and ends the update process.
	/// </summary>
	IEnumerator GetRequest(string uri, System.Action<string> answer)
	{
		using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
		{
			yield return webRequest.SendWebRequest();

			string[] pages = uri.Split('/');
			int page = pages.Length - 1;

			if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
			{
				Debug.Log(pages[page] + ": Error: " + webRequest.error);
				isUpdateProcess = false;
			}
			else
			{
				answer.Invoke(webRequest.downloadHandler.text);
			}
		}
	}

	private void DownloadFile(string url)
	{
		var myWebClient = new WebClient();
		myWebClient.DownloadFileCompleted += DownloadFileCompleted;
		myWebClient.DownloadProgressChanged += Client_DownloadProgressChanged;
		// Downloads to a temporary name, so CheckNewFilesAndSetup, which looks for .exe files,
		// does not see a partial file.
		myWebClient.DownloadFileAsync(new Uri(url), Path.Combine(Directory.GetCurrentDirectory(), "Data/setup.exe.download"));
	}

	private bool isAborted = false;

	private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	{
		// Without a progress bar, the first progress event cancels the download. It writes
		// clear.bat, which waits a second, deletes each .exe in Data, deletes itself, and is
		// started.
		if (progressBar == null)
		{
			if (!isAborted)
			{
				isAborted = true;
				WebClient myWebClient = sender as WebClient;

				myWebClient.CancelAsync();
				myWebClient.Dispose();

				string content = "";
				string[] files = Directory.GetFiles("Data");
				string[] exe_files = Array.FindAll(files, f => f.EndsWith(".exe"));
				if (exe_files != null && exe_files.Length > 0)
				{
					//таймаут, чтобы данный процесс (Unity) успел закрыться
					content += "TIMEOUT /T 1 /NOBREAK\n";

					for (int i = 0; i < exe_files.Length; i++)
					{
						content += "del \"" + exe_files[i] + "\" /q\n";
					}

					content += "del %0";

					File.WriteAllText("clear.bat", content);
					Process.Start("clear.bat");
				}
			}
		}
		else
		{
			progressBar.SetProgress(e.ProgressPercentage/100f,
				string.Format("Загрузка обновления: {0}%", e.ProgressPercentage));
		}
	}

	private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
	{
		(sender as WebClient).Dispose();
		// A cancelled or failed download leaves the temporary file and only ends the update
		// process.
		if (e.Error == null && !e.Cancelled)
		{
			progressBar.Clear();
			var source = Path.Combine(Directory.GetCurrentDirectory(), "Data/setup.exe.download");
			// "Data/setup.exe.download" becomes "Data/setup.exe".
			var dest = source.Replace(".download", "");
			System.IO.File.Move(source, dest);
			CheckNewFilesAndSetup(); //проверить есть ли в папке новый файл
		}

		isUpdateProcess = false;
	}

	private void CheckNewFilesAndSetup()
	{
		if (!Directory.Exists("Data"))
			Directory.CreateDirectory("Data");

		Debug.Log("Check new version");
		string content = "";
		string[] files = Directory.GetFiles("Data");
		string[] exe_files = Array.FindAll(files, f => f.EndsWith(".exe"));
		if (exe_files != null && exe_files.Length > 0)
		{
			for (int i = 0; i < exe_files.Length; i++)
			{
				// Each installer is run and waited for, then deleted; the last line deletes the
				// batch file itself.
				content += "start \"\" /wait \"" + exe_files[i] + "\"\n";
				content += "del \"" + exe_files[i] + "\" /q\n";
			}

			content += "del %0";

			File.WriteAllText("startUpdate.bat", content);
			Thread.Sleep(10);

			readyToInstall = true;
			Debug.Log("Ready to install");
		}
	}

	private void Update()
	{
		if (isUpdateProcessStarted)
		{
			if (!isUpdateProcess)
			{
				if (RegistrationIsOK)
				{
					// Runs every frame once the update has ended and the license was valid.
					if (readyToInstall)
					{
						MessageBoxInstalUpdate.SetActive(true);
					}
					else
					{
						SceneManager.LoadScene("Menu");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The batch file is started before quitting, so the installers run after the program exits.
	/// </summary>
	public void OnStartUpdateClick()
	{
		Process.Start("startUpdate.bat");
		Application.Quit();
	}
	
	public void OnSkipUpdateClick()
	{
		SceneManager.LoadScene("Menu");
	}

	public void Registration()
	{
		var o = new SecurityEVDEVAN.TSecurityEVDEVAN();
		o.Initialize("");
		// The key typed in the form is submitted; a valid result goes straight to the menu without
		// checking for updates.
		o.Registration(textField.text);
		if (o.IsValid())
		{
			o.Dispose();
			SecurityEVDEVAN.Debug.Clear();
			SceneManager.LoadScene("Menu");
		}
		else
		{
			RegistrationIsOK = false;
			RegistrationFormScreen.statustext = "Activation error. code(" + String.Join(", ",
				                                    SecurityEVDEVAN.Debug.errorCodes.ConvertAll(val => val.ToString()).ToArray()) +
			                                    ")";
			MessageBoxError.transform.Find("Form/MessageText").GetComponent<Text>().text = RegistrationFormScreen.statustext;
			SecurityEVDEVAN.Debug.UploadToFile();
			MessageBoxError.SetActive(true);
			o.Dispose();
		}
	}

	public void CancelRegistration()
	{
		Application.Quit();
	}

	public void PasteFromClipboard()
	{
		textField.text = GUIUtility.systemCopyBuffer;
    }
}
