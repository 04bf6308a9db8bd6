/*
 * Runs a location-sharing map screen. It keeps two phone numbers in PlayerPrefs, sends the
 * device's GPS fix to a web endpoint, asks the same endpoint for the partner's last fix, and shows
 * either position as a static map image. Start chooses between the setup GUI and the map GUI, and
 * SetMyNumber, SetLoverNumber and SetNumber finish setup later. Update runs each frame: it shows
 * the GPS and network error overlays, shows a waiting image while any loader flag is set, and
 * times the ad banners. PushMyPos and CheckOtherPos call LoadMyPos or LoadOtherPos on success, and
 * those build a map URL and start GetMap; all three requests store their WWW in MapWWW.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

[Serializable]
public class NumberStruct{
	public string mynum;
	public string lovernum;
}

[Serializable]
public class MainProcess : MonoBehaviour {
	
	public bool   	FreeApp        					= false;
	/// <summary>
	/// Read only in Start, where true skips the first ad fetch and the small banner.
	/// </summary>
	public bool   	NoAdFlag       					= false;
	/// <summary>
	/// True while the medium banner from GetYourPos is up; Update swaps back to the small banner
	/// once realtimeSinceStartup passes BigAdvertime.
	/// </summary>
	public bool   	BigAdverFlag   					= false;
	public double   Advertime          				= 0;
	public double   BigAdvertime          			= 0;
	
	public string 	mynumber						= "";
	public string 	agreenumber						= "";
	
	public GameObject 		MapGUIs         		= null;
	public GameObject 		SettingGUIs         	= null;
	public GameObject 		MapGUIObject            = null;
	public GameObject 		WaitingImg              = null;
	public GameObject		WaitingImgTexture		= null;
	public GameObject 		GPSError                = null;
	public GameObject 		NETError                = null;
	public GameObject 		Advertisement_Zenvira      = null;
	public GameObject 		Advertisement_garlefen      = null;
	/// <summary>
	/// 0 means neither ad object is shown, while 1 or 2 records which of the two GetYourPos
	/// activated; Update hides both after Zentaria_Advertime.
	/// </summary>
	public int      		Zentaria_Advercount      = 0;
	public double   		Zentaria_Advertime       = 0;
	
	public GameObject		UpdateTime				= null;
	
	/// <summary>
	/// Set while the matching request is in flight, so Update shows WaitingImg and forwards MapWWW
	/// progress whenever any of the three is true.
	/// </summary>
	public bool				MyInfoLoader   			= false;
	public bool				YourInfoLoader 			= false;
	public bool				MapLoader				= false;
	/// <summary>
	/// Becomes 1 and is saved under LoverTrackerInit only when SetNumber accepts both numbers; 0
	/// keeps the setup GUI on the next Start.
	/// </summary>
	public int				Initialized				= 0;
	/// <summary>
	/// True while setup is pending; Update stops before its position and ad timers, and SetNumber
	/// performs the deferred location and service start.
	/// </summary>
	public bool				LaterInit				= false;
	
	public bool				mymapview				= true;//trueじゃなければ他人マップ
	/// <summary>
	/// ZoomIn and ZoomOut keep this in 0..21, and it is passed unchanged as the zoom parameter.
	/// </summary>
	public int				zoomlevel				= 0;
	/// <summary>
	/// 0 satellite, 1 roadmap, 2 the OpenStreetMap static map; maptypestring only reaches the
	/// Google URL.
	/// </summary>
	public int          	maptypenum              = 0;
	public string       	maptypestring           = "";//roadmapで通常 satelliteで航空写真
	public float 			latitude 				= 0;//マイ位置 緯度
	public float 			longitude 				= 0;//マイ位置 経度
	/// <summary>
	/// Partner coordinates as text exactly as received, with an empty line replaced by "0".
	/// </summary>
	public string			othercoodx				= "";
	public string			othercoody				= "";
	public string			UpdatedTime				= "";//更新時間
	/// <summary>
	/// Deadline in realtimeSinceStartup seconds; locationServicesDidUpdate pushes only after it,
	/// and every PushMyPos request moves it 60 s ahead.
	/// </summary>
	public double			AutoSetTime				= 0;//自動マイ位置送信
	/// <summary>
	/// Time of the last first-scene push attempt in Update, limiting retries to one per second.
	/// </summary>
	public double			checkpos				= 0;
	public bool				firstscene				= false;
	public double			WebTime        			= 0;
	/// <summary>
	/// While the GPS overlay is shown, Update restarts location services once this passes, then
	/// sets it 5 s ahead.
	/// </summary>
	public double			Refreshtime				= 0;
	public float            before_progress			= 0.0f;

    /// <summary>
    /// Shared by every request coroutine, so progress always reflects the request started last.
    /// </summary>
    public WWW              MapWWW;
    private string secretCode = "YOUR_SECRET_CODE";


    public virtual void Start () {
    	iPhoneKeyboard.autorotateToPortrait           = false;
    	iPhoneKeyboard.autorotateToPortraitUpsideDown = false;
    	iPhoneKeyboard.autorotateToLandscapeRight     = false;
    	iPhoneKeyboard.autorotateToLandscapeLeft      = false;
		
		// Missing keys read as an empty string and 0, so a first run falls into the setup branch
		// below.
		mynumber = PlayerPrefs.GetString("LoverTrackerMyNumber");
		agreenumber = PlayerPrefs.GetString("LoverTrackerLoverNumber");
		Initialized = PlayerPrefs.GetInt("LoverTrackerInit");
		
		// Setup is shown if the app was never initialised, the own number is under 2 characters,
		// or either number equals the all-zeros value stored here.
		if(Initialized == 0 || mynumber.Length < 2 || mynumber == "00000000000" || agreenumber == "00000000000"){
			mynumber = "00000000000";
			agreenumber = "00000000000";
			MapGUIs.SetActiveRecursively(false);
			SettingGUIs.SetActiveRecursively(true);
			LaterInit = true;
		}else{
			MapGUIs.SetActiveRecursively(true);
			SettingGUIs.SetActiveRecursively(false);
			LaterInit = false;
		}
		
		maptypestring = "satellite";
		maptypenum = 0;
		Refreshtime = 0;
		// Asks for 5 m accuracy and a 5 m update distance.
		if(LaterInit == false){Input.location.Start (5f, 5f);}
		if(LaterInit == false){
			// Hands both numbers to a static Java method over JNI; its returned string is only
			// logged.
			AndroidJNI.AttachCurrentThread();
			var jc = new AndroidJavaClass ("com.zentaria.nizainar1dui1.ServiceActivity");
			var s = jc.CallStatic<string>("SetNumbers", mynumber, agreenumber);
			Debug.Log("GPS : "+s);
		}
		if(NoAdFlag == false){
			MobclixAndroid.getAd();
			Debug.Log("Advertisement : Start Get Ad");
			MobclixAndroid.createBanner(MobclixAndroidAd.smallBanner, MobclixAdPlacement.bottom);
			// The first repeat fetch comes 60 s after start, and Update then re-fetches every 600
			// s.
			Advertime = Time.realtimeSinceStartup+60;
		}
		// Makes Update push the position and load the own map as soon as GPS is running.
		firstscene = true;
		Advertisement_Zenvira.SetActiveRecursively(false);
		Advertisement_garlefen.SetActiveRecursively(false);
		Zentaria_Advercount = 0;
    }

    /// <summary>
    /// Copies the latest fix and pushes at most once per AutoSetTime window; only the first push
    /// (flag true) also loads the own map.
    /// </summary>
    public virtual void locationServicesDidUpdate(){
    	float starttime = Time.realtimeSinceStartup;
		if (Input.location.status == LocationServiceStatus.Running){
			latitude = Input.location.lastData.latitude;
			longitude = Input.location.lastData.longitude;
			
			if(starttime > AutoSetTime){
				AutoSetTime = starttime+60;
				if(firstscene == true){
					StartCoroutine_Auto (PushMyPos(true));
					mymapview = true;
					firstscene = false;
				}else{
					StartCoroutine_Auto (PushMyPos(false));
				}
			}
			
		}
    }

    public virtual void Update () {
    	float starttime = Time.realtimeSinceStartup;
    	if(mymapview == true){
			// The partner's update-time label is hidden whenever the own map is in view.
			if(UpdateTime.active == true)UpdateTime.SetActiveRecursively(false);
    	}
		// On the frame an error overlay first appears, the waiting image is hidden and the rest of
		// Update is skipped; the network check runs only while GPS is fine or its overlay is
		// already up.
		if (Input.location.status != LocationServiceStatus.Running){
			if(GPSError.active == false){
				GPSError.SetActiveRecursively(true);
				if(WaitingImg.active == true)WaitingImg.SetActiveRecursively(false);
				return;
			}else{
				if(starttime > Refreshtime){
					Refreshtime = starttime+5;
					Input.location.Start (5f, 5f);
				}
			}
		}else{
			if(GPSError.active == true)GPSError.SetActiveRecursively(false);
		}
		if(Application.internetReachability == NetworkReachability.NotReachable){
			if(NETError.active == false){
				NETError.SetActiveRecursively(true);
				if(WaitingImg.active == true)WaitingImg.SetActiveRecursively(false);
				return;
			}
		}else{
			if(NETError.active == true)NETError.SetActiveRecursively(false);
		}
		
		// The waiting image is toggled only when neither error overlay is showing.
		if(GPSError.active == false && NETError.active == false){
			if(WaitingImg.active == false){
				if(MyInfoLoader == true || YourInfoLoader == true || MapLoader == true){
					WaitingImg.SetActiveRecursively(true);
				}
			}else{
				if(WaitingImg.active == true && MyInfoLoader == false && YourInfoLoader == false && MapLoader == false){
					WaitingImg.SetActiveRecursively(false);
				}
			}
		}
		
		if(MapLoader == true || MyInfoLoader == true || YourInfoLoader == true){
			if(WaitingImgTexture.active == true)WaitingImgTexture.SendMessage("SetProgress",MapWWW.progress);
			before_progress = MapWWW.progress;
		}
		
		// During setup no position push or ad timer runs.
		if(LaterInit==true)return;
		
		// PushMyPos clears firstscene once GPS is running, so these retries stop after the first
		// successful attempt.
		if(starttime > checkpos+1){
			checkpos = starttime;
			if(firstscene == true){
				StartCoroutine_Auto (PushMyPos(true));
				mymapview = true;
			}
		}
		
		if(starttime > Advertime){
			Debug.Log("Advertisement : Repeat Get Ad");
			Advertime = starttime+600;
			MobclixAndroid.getAd();
		}
		if(BigAdverFlag == true){
			if(starttime > BigAdvertime){
				Debug.Log("Advertisement : Small Banner");
				MobclixAndroid.createBanner(MobclixAndroidAd.smallBanner, MobclixAdPlacement.bottom);
				BigAdverFlag = false;
			}
		}
		if(Zentaria_Advercount > 0){
			if(starttime > Zentaria_Advertime){
				Zentaria_Advercount = 0;
				Advertisement_Zenvira.SetActiveRecursively(false);
				Advertisement_garlefen.SetActiveRecursively(false);
			}
		}

    }
    
    public virtual void SetMyPos () {
		StartCoroutine_Auto (PushMyPos(true));
		mymapview = true;
    }
    
    /// <summary>
    /// Always switches to the partner view. In the free build, when no medium banner is up, it also
    /// shows one for 20 s, along with one of the two ad objects.
    /// </summary>
    public virtual void GetYourPos () {
    	float starttime = Time.realtimeSinceStartup;
		if(firstscene != false)firstscene = false;
		mymapview = false;
	    StartCoroutine_Auto (CheckOtherPos());
		if(BigAdverFlag == false && FreeApp == true){
			Debug.Log("Advertisement : Big Banner Ad");
			MobclixAndroid.createBanner(MobclixAndroidAd.mediumBanner, MobclixAdPlacement.top);
			BigAdvertime = starttime+20;
			BigAdverFlag = true;
			
			// Integer Range excludes the maximum, so this yields 1 or 2.
			Zentaria_Advercount = UnityEngine.Random.Range(1,3);
			Zentaria_Advertime = starttime+20;
			if(Zentaria_Advercount == 1){
				Advertisement_Zenvira.SetActiveRecursively(true);
			}else{
				Advertisement_garlefen.SetActiveRecursively(true);
			}
		}
    }

    public virtual void ZoomIn () {
		// Increments before clamping: 20 becomes 21 and reloads, while 21 becomes 22, is clamped
		// back to 21 and does not reload.
		zoomlevel = zoomlevel+1;
		if(zoomlevel > 21){
			zoomlevel = 21;
			return;
		}
		if(mymapview == true){
			LoadMyPos();
		}else{
			LoadOtherPos();
		}
    }

    public virtual void ZoomOut () {
		// At zoom 0 nothing changes and no map is reloaded.
		if(zoomlevel > 0){
			zoomlevel = zoomlevel-1;
			if(mymapview == true){
				LoadMyPos();
			}else{
				LoadOtherPos();
			}
		}
    }

    public virtual void MapType_GoogleSatelite () {
		maptypestring = "satellite";
		maptypenum = 0;
		if(mymapview == true){
			LoadMyPos();
		}else{
			LoadOtherPos();
		}
    }

    public virtual void MapType_GoogleNormal () {
		maptypestring = "roadmap";
		maptypenum = 1;
		if(mymapview == true){
			LoadMyPos();
		}else{
			LoadOtherPos();
		}
    }

    public virtual void MapType_OpenStreet () {
		// The URL builders swap in the OpenStreetMap URL when maptypenum is 2, which ignores this
		// string.
		maptypestring = "roadmap";
		maptypenum = 2;
		if(mymapview == true){
			LoadMyPos();
		}else{
			LoadOtherPos();
		}
    }

    public virtual void SetMyNumber (string data) {
    	// Values of 2 characters or fewer are ignored; accepted values are saved at once, before
    	// SetNumber confirms.
    	if(data.Length > 2){
			mynumber = data;
			PlayerPrefs.SetString("LoverTrackerMyNumber",data);
		}
    }

    public virtual void SetLoverNumber (string data) {
    	if(data.Length > 2){
			agreenumber = data;
			PlayerPrefs.SetString("LoverTrackerLoverNumber",data);
		}
    }

    public virtual void SetNumber () {
    	if(mynumber.Length>2 && agreenumber.Length>2){
			Initialized = 1;
			PlayerPrefs.SetInt("LoverTrackerInit",1);
			
			MapGUIs.SetActiveRecursively(true);
			SettingGUIs.SetActiveRecursively(false);
			
			// If GPS is not running yet, SetMyPos's push returns early; firstscene, still true
			// from Start, then lets Update retry it.
			if(LaterInit == true)Input.location.Start (5f, 5f);
			if(LaterInit == true){
				AndroidJNI.AttachCurrentThread();
				var jc = new AndroidJavaClass ("com.zentaria.nizainar1dui1.ServiceActivity");
				var s = jc.CallStatic<string>("SetNumbers", mynumber, agreenumber);
			}
			if(LaterInit == true){SetMyPos();LaterInit=false;}
		}
    }

    /// <summary>
    /// Gives up without a request when GPS is not running or the fix is exactly 0,0; flag decides
    /// whether a successful push also reloads the own map.
    /// </summary>
    public virtual IEnumerator PushMyPos(bool flag) {
		if (Input.location.status == LocationServiceStatus.Running){
			latitude = Input.location.lastData.latitude;
			longitude = Input.location.lastData.longitude;
			
			if(firstscene == true)firstscene = false;
		}else{
			yield break;
		}
		if(latitude == 0 && longitude == 0){
			yield break;
		}
		
		string mynum = WWW.EscapeURL(mynumber);
		string agreenum = WWW.EscapeURL(agreenumber);
		// InvariantCulture keeps a dot separator on every locale, so 35.5 never becomes "35,5" in
		// the URL or digest.
		string coodx = latitude.ToString(CultureInfo.InvariantCulture);
		string coody = longitude.ToString(CultureInfo.InvariantCulture);
		// The check value is an MD5 of escaped mynum, coodx, coody, agreenum and secretCode in
		// that order, so changing the order or formatting changes the digest.
		string hash = MD5.Md5Sum(mynum + coodx + coody + agreenum + secretCode); 
		string loginurl = "http://www.tracker-service.example/unitygames/nizainar_push.php?"+"mynumber="+mynum+"&coodx="+coodx+"&coody="+coody+"&agreenumber="+agreenum+"&check="+hash;
		
		AutoSetTime = Time.realtimeSinceStartup+60;
		MyInfoLoader = true;
		WebTime = Time.realtimeSinceStartup;
		WWW www = MapWWW = new WWW(loginurl);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			MyInfoLoader = false;
			Debug.Log("error");
		} else {
			// The reply content does not change the outcome; any non-error reply counts as
			// success.
			System.IO.StringReader sr = new System.IO.StringReader(www.text);
			string msg = sr.ReadLine();
			MyInfoLoader = false;
			
			if(flag == true){LoadMyPos();}
		}
    }

    /// <summary>
    /// The reply is read as lines: a message, an integer status and, when the status is 0,
    /// latitude, longitude and update time.
    /// </summary>
    public virtual IEnumerator CheckOtherPos() {
		string mynum = WWW.EscapeURL(mynumber);
		string agreenum = WWW.EscapeURL(agreenumber);
		string hash = MD5.Md5Sum(mynum + agreenum + secretCode); 
		string loginurl = "http://www.tracker-service.example/unitygames/nizainar_get.php?"+"mynumber="+mynum+"&agreenumber="+agreenum+"&check="+hash;
		YourInfoLoader = true;
		WebTime = Time.realtimeSinceStartup;
		WWW www = MapWWW = new WWW(loginurl);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.Log("error");
			YourInfoLoader = false;
		} else {
			YourInfoLoader = false;
			System.IO.StringReader sr = new System.IO.StringReader(www.text);
			
			Debug.Log(www.text);
			
			string msg = sr.ReadLine();
			// A second line that is not an integer makes int.Parse throw and ends the coroutine.
			int flag = int.Parse(sr.ReadLine());
			if(flag == 0){
				string coodx = sr.ReadLine();
				string coody = sr.ReadLine();
				string updateddate = sr.ReadLine();
				if(coodx.Length < 1)coodx = "0";
				if(coody.Length < 1)coody = "0";
				othercoodx = coodx;
				othercoody = coody;
				UpdatedTime = updateddate;
				UpdateTime.SetActiveRecursively(true);
				UpdateTime.SendMessage("SetUpdateTime",UpdatedTime);
				mymapview = false;
				LoadOtherPos();
			}else{
				Debug.Log(msg);
				Debug.Log(flag);
			}
		}
    }

    public virtual void LoadMyPos () {
		// These locals shadow the fields, and InvariantCulture keeps dots as decimal separators.
		string latitude = this.latitude.ToString(CultureInfo.InvariantCulture);
		string longitude = this.longitude.ToString(CultureInfo.InvariantCulture);
		string mapurl = "http://maps.googleapis.com/maps/api/staticmap?center="+latitude+","+longitude+"&zoom="+zoomlevel+"&size=2048x2048&markers=color:blue%7Clabel:M%7C"+latitude+","+longitude+"&maptype="+maptypestring+"&sensor=true&mobile=true&key=YOUR_GOOGLE_MAPS_API_KEY";
		// The own marker is blue "M" on Google and gold on OpenStreetMap; LoadOtherPos uses red
		// "Y" and the plain marker.
		if(maptypenum == 2)mapurl = "http://staticmap.openstreetmap.de/staticmap.php?center="+latitude+","+longitude+"&zoom="+zoomlevel+"&size=2048x2048&markers="+latitude+","+longitude+",ol-marker-gold";
		StartCoroutine_Auto (GetMap(mapurl));
    }

    public virtual void LoadOtherPos () {
		string mapurl = "http://maps.googleapis.com/maps/api/staticmap?center="+othercoodx+","+othercoody+"&zoom="+zoomlevel+"&size=2048x2048&markers=color:red%7Clabel:Y%7C"+othercoodx+","+othercoody+"&maptype="+maptypestring+"&sensor=true&mobile=true&key=YOUR_GOOGLE_MAPS_API_KEY";
		if(maptypenum == 2)mapurl = "http://staticmap.openstreetmap.de/staticmap.php?center="+othercoodx+","+othercoody+"&zoom="+zoomlevel+"&size=2048x2048&markers="+othercoodx+","+othercoody+",ol-marker";
		StartCoroutine_Auto (GetMap(mapurl));
    }

    /// <summary>
    /// MapLoader is cleared on both paths, but the texture is passed on only without an error; the
    /// map object returns to the origin either way.
    /// </summary>
    public virtual IEnumerator GetMap(string mapurl) {
    	MapLoader = true;
    	WebTime = Time.realtimeSinceStartup;
		WWW www = MapWWW = new WWW(mapurl);
    	Debug.Log("Map : loading");
    	bool errorflag = false;
		yield return www;
		if (www.error != null) {
			MapLoader = false;
			errorflag = true;
			Debug.Log(www.error);
		}
		MapLoader = false;
		if(errorflag == false)MapGUIObject.SendMessage("SetTexture",www.texture);
		MapGUIObject.transform.position = new Vector3(0,0,0);
    }

    public virtual void GotoBravarix () {
		Application.OpenURL("http://www.games-portal.example");
    }

    public virtual void Goto7k7q () {
		Application.OpenURL("http://www.minigames.example");
    }
    public virtual void Main () {
    }
}
