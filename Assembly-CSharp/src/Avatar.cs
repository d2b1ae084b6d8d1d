using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


/// <summary>
/// This class encapsulates all the data and the graphics for a player in the game.
/// </summary>
public class Avatar : MonoBehaviour
{
    public static bool UserAvatarLoading = true;
    
    private const int AvatarMaxCount = 25;
    #region Avatar Properties
    /// <summary>
    /// The parts of the rig
    /// </summary>
    public Transform[] myBones;
    /// <summary>
    /// Bone weights for the tatoos
    /// </summary>
    public BoneWeight[] myWeights;
    /// <summary>
    /// Should this avatar animate
    /// </summary>
    public bool animate = true;
    /// <summary>
    /// The texture for the arms
    /// </summary>
    public Texture2D arms;
    /// <summary>
    /// The texture for the eyes
    /// </summary>
    public Texture2D eyes;
    /// <summary>
    /// The texture for the face
    /// </summary>
    public Texture2D face;
    /// <summary>
    /// The texture for the hair
    /// </summary>
    public Texture2D hair;
    /// <summary>
    /// The texture for the legs
    /// </summary>
    public Texture2D legs;
    /// <summary>
    /// The texture for the shirt
    /// </summary>
    public Texture2D shirt;
    /// <summary>
    /// The texture for the shoes
    /// </summary>
    public Texture2D shoes;
    /// <summary>
    /// The texture for the pants
    /// </summary>
    public Texture2D pants;
    /// <summary>
    /// The available texture keys, used to request a texture
    /// </summary>
    private string[] textureKeys = new string[] { "arms", "eyecolor", "face", "haircolor", "skin", "top", "shoes", "bottom" };
    /// <summary>
    /// The location of the texture in the combined texture atlas
    /// </summary>
    private Rect[] textureRects = new Rect[]
    {
        new Rect(0.25f, 0.75f, 0.25f, 0.25f), //arms
        new Rect(0.0f, 0.875f, 0.125f, 0.125f), // eyecolor
        new Rect(0.0f, 0.0f, 0.5f, 0.5f), // face
        new Rect(0.0f, 0.75f, 0.25f, 0.125f),// haircolor
        new Rect(0.25f, 0.5f, 0.25f, 0.25f),// skin
        new Rect(0.5f, 0.5f, 0.5f, 0.5f), //top
        new Rect(0.0f, 0.5f, 0.25f, 0.25f), // shoes
        new Rect(0.5f, 0.0f, 0.5f, 0.5f) // bottom
    };
    /// <summary>
    /// A reference to the right hand for object management
    /// </summary>
    public Transform rightHand;
    /// <summary>
    /// Reference to the mesh for the legs
    /// </summary>
    public GameObject legsMesh;
    /// <summary>
    /// Reference to the mesh for the torso
    /// </summary>
    public GameObject torsoMesh;
    /// <summary>
    /// Reference to the mesh for the head
    /// </summary>
    public GameObject headMesh;
    /// <summary>
    /// Reference to the mesh for the hair
    /// </summary>
    public GameObject hairMesh;
    /// <summary>
    /// Is this avatar dirty, meaning does it need to be updated
    /// </summary>
    public bool dirty = false;
    /// <summary>
    /// The skeleton root, the name of the top-most skeleton object
    /// </summary>
    public string skelRoot = "Hips";
    /// <summary>
    /// The volume of the step sound
    /// </summary>
    public float stepVolume = 0.15f;
    /// <summary>
    /// The template material, the material which the new one is cloned from
    /// </summary>
    public Material templateMaterial;
    /// <summary>
    /// The animation component
    /// </summary>
    public Animation animator;
    /// <summary>
    /// The name of the current animation playing
    /// </summary>
    public string playing = "";
    /// <summary>
    /// The sound for when the left foot steps
    /// </summary>
    public AudioClip leftStep;
    /// <summary>
    /// The sound for when the right foot steps
    /// </summary>
    public AudioClip rightStep;
    /// <summary>
    /// The animations for this avatar
    /// </summary>
    public AnimationClip[] animations;
    /// <summary>
    /// Utility event for managing the foot steps of the avatar
    /// </summary>
    AnimationEvent leftFoot = new AnimationEvent();
    /// <summary>
    /// Utility event for managing the foot steps of the avatar
    /// </summary>
    AnimationEvent rightFoot = new AnimationEvent();
    /// <summary>
    /// Utility event for managing the LEFT walk foot step events
    /// </summary>
    AnimationEvent leftWalkFoot = new AnimationEvent();
    /// <summary>
    /// Utility event for managing the RIGHT walk foot step events
    /// </summary>
    AnimationEvent rightWalkFoot = new AnimationEvent();
    /// <summary>
    /// The clips that already carry the foot step events, which stay on a clip once added
    /// </summary>
    static List<AnimationClip> steppedClips = new List<AnimationClip>();
    /// <summary>
    /// The animation master bone
    /// </summary>
    Transform animationMaster;
    /// <summary>
    /// A reference to the transform of our game object
    /// </summary>
    Transform me;
    /// <summary>
    /// The list of textures
    /// </summary>
    Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// A reference to the instance of the head
    /// </summary>
    GameObject avatarHead;
    /// <summary>
    /// a reference to the instance of the torso
    /// </summary>
    GameObject avatarTorso;
    /// <summary>
    /// a reference to the instance of the legs
    /// </summary>
    GameObject avatarLegs;
    /// <summary>
    /// a reference to the instance of the hair
    /// </summary>
    GameObject avatarHair;
    /// <summary>
    /// a reference to the combined avatar mesh
    /// </summary>
    GameObject combinedAvatar;
    /// <summary>
    /// a reference to the transform of the head
    /// </summary>
    Transform headTransform;

    #endregion
    #region Step handling
    /// <summary>
    /// The left or right foot, for step handling
    /// </summary>
    public static Side LeadFoot = Side.None;
    #endregion

    // id of the last instantiated avatar
    private static int lastAvatarId = 0;
    private int avatarId;

    // number of currently enabled avatars
    private static int avatarCount = 0;
    /// <summary>
    /// The single background thread that combines the meshes
    /// </summary>
    private static Thread combinerThread = null;
    private Mesh combinedMesh = null;
    static AutoResetEvent combinerEvent;
    static Queue<MeshCombineJob> toCombine = new Queue<MeshCombineJob>();

    // the job currently processed by the combiner thread.
    class MeshCombineJob {
        public Avatar caller;
        public MeshCombineUtility2.MeshInstance[] instances;

        public MeshCombineJob(Avatar caller, MeshCombineUtility2.MeshInstance[] toCombine) {
            this.caller = caller;
            this.instances = toCombine;
        }
    }

    // continuously running, looking for new mesh combine jobs
    private static bool runThread = true;
    /// <summary>
    /// Drains every queued job, then sleeps until WakeCombiner signals or one second passes. It
    /// checks runThread before each job and each wait, so clearing it stops the loop within one
    /// pass.
    /// </summary>
    private static void Combiner() {
        System.Console.WriteLine("Mesh combiner thread starts.");
        // waits up to a second, or until a new request arrives.
        while (runThread) {
            while (runThread && toCombine.Count > 0) {
                try {
                    // A null entry is skipped. An exception in one job is logged and the loop
                    // moves on to the next job, so one bad job never stops the thread.
                    MeshCombineJob job;
                    lock (toCombine) job = toCombine.Dequeue();
                    if (job != null) {
                        Mesh ncm = MeshCombineUtility2.Combine(job.instances, false);
                        // The finished mesh is written back onto the avatar that queued the job.
                        // This write happens on the combiner thread, not the main thread.
                        job.caller.combinedMesh = ncm;
                    }
                } catch (Exception e) {
                    System.Console.WriteLine("Avatar MeshCombiner exception: {0}", e);
                }
            }
            try {
                // Waking up after at most 1000 ms means a job is still picked up even when a Set
                // is missed.
                combinerEvent.WaitOne(1000, false);
            } catch (Exception e) {
                System.Console.WriteLine("Mesh combiner thread is unable to wait because of {0}", e);
            }
        }
        System.Console.WriteLine("Mesh combiner thread finished.");
    }

    /// <summary>
    /// On application start
    /// </summary>
    void Awake()
    {
        // Ids start at 1 and are never reused, because the counter only grows across all avatars.
        avatarId = ++lastAvatarId;

        combinerEvent = new AutoResetEvent(false);
        // One combiner thread serves every avatar. Only the first Awake starts it. It is a
        // background thread, so it does not keep the process alive on exit.
        if (combinerThread == null) {
            combinerThread = new Thread(Combiner);
            combinerThread.IsBackground = true;
            combinerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            combinerThread.Start();
        }

        
        me = transform;
    }
#region Console
    /// <summary>
    /// Handle the OnEable event
    /// </summary>
    void OnEnable()
    {
        avatarCount++;
    }

    /// <summary>
    /// Handle the OnDisable event
    /// </summary>
    void OnDisable()
    {
        avatarCount--;
    }
#endregion
    void Start()
    {
    }

    void Update()
    {
        // About 3% of frames try a blink. PlayAnimation ignores the request while blink is already
        // playing, so a blink is never restarted part way.
        if (UnityEngine.Random.value > 0.97f)
        {
            PlayAnimation("blink");
        }
        if (dirty)
        {
            // The dictionary is rebuilt from the public fields, so changes made in the Inspector
            // take effect. Note that the "skin" key is fed from the legs field.
            ClearTextures();
            SetTexture("arms", arms);
            SetTexture("eyecolor", eyes);
            SetTexture("face", face);
            SetTexture("haircolor", hair);
            SetTexture("skin", legs);
            SetTexture("top", shirt);
            SetTexture("shoes", shoes);
            SetTexture("bottom", pants);
            // dirty is cleared straight away, so one change starts only one rebuild, even though
            // the rebuild runs over later frames.
            StartCoroutine(UpdateAvatar());
            dirty = false;
        }
    }

    /// <summary>
    /// Set the animation for the avatar
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    public void SetAnimation(string animationName)
    {
        SetAnimation(animationName, 1f);
    }

    /// <summary>
    /// Set the animation for the avatar
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    /// <param name="speed">Speed.</param>
    public void SetAnimation(string animationName, float speed)
    {
        // This crossfades over 0.2 s. The two-argument FadeAnimation uses a slower 1 s fade.
        FadeAnimation(animationName, speed, 0.2f);
    }

    /// <summary>
    /// Fades the animation.
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    public void FadeAnimation(string animationName)
    {
        FadeAnimation(animationName, 1f);
    }

    /// <summary>
    /// Fades the animation.
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    /// <param name="speed">Speed.</param>
    public void FadeAnimation(string animationName, float speed)
    {
        FadeAnimation(animationName, speed, 1f);
    }

    /// <summary>
    /// Plays the animation.
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    public void PlayAnimation(string animationName)
    {
        PlayAnimation(animationName, 1f);
    }

    /// <summary>
    /// Plays the animation.
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    /// <param name="spd">Spd.</param>
    public void PlayAnimation(string animationName, float spd)
    {
        // A clip that is missing or already playing is ignored, and its speed is left unchanged.
        // This path does not update playing and does not send SetState.
        if (animate && animator != null &&
           animator[animationName] != null &&
               !animator.IsPlaying(animationName))
        {
            animator[animationName].speed = spd;
            animator.Play(animationName);
        }
    }
	
	public void BlendAnimation(string animationName, float spd, float target, float duration){
		if (animate && animator != null &&
           animator[animationName] != null &&
               !animator.IsPlaying(animationName))
        {
            animator[animationName].speed = spd;
            // Blend moves the clip's weight toward target over duration seconds without fading
            // other clips out. Like PlayAnimation, it does nothing while the clip is already
            // playing.
            animator.Blend(animationName, target, duration);
        }
	}

    /// <summary>
    /// Fades the animation.
    /// </summary>
    /// <param name="animationName">Animation name.</param>
    /// <param name="speed">Speed.</param>
    /// <param name="time">Time.</param>
    public void FadeAnimation(string animationName, float speed, float time)
    {
        if (animate)
        {
            // Current state is tracked by name in playing. Asking for the same name again only
            // changes its speed. It does not crossfade again and does not send SetState.
            if (!(playing == animationName))
            {
                if (animator != null && animator[animationName] != null)
                {
                    animator[animationName].speed = speed;
                    animator.CrossFade(animationName, time);
                    // playing only changes when the clip exists, so a request for a missing clip
                    // leaves the old state in place.
                    playing = animationName;
					// Notify other components about the change in state
                    SendMessage("SetState", animationName, SendMessageOptions.DontRequireReceiver);
                }
            }
			// If the animation is already playing, just change the speed
            else if (animator != null && animator[animationName] != null)
            {
                animator[animationName].speed = speed;
            }
        }
    }
/// <summary>
    /// Resets the animations.
    /// </summary>
    public void ResetAnimations()
    {
        // This only empties the clip list. Clips already added to animator stay there.
        animations = new AnimationClip[0];
    }

    /// <summary>
    /// Loads the animations from .
    /// </summary>
    /// <param name="animationPack">The game object with an animation component</param>
    public void LoadAnimationsFrom(GameObject animationPack)
    {
        // Both checks use Unity's object truth test, so a destroyed pack or a pack without an
        // Animation component is ignored.
        if (animationPack)
        {
            Animation animation = (Animation)animationPack.GetComponent(typeof(Animation));
            if (animation)
            {
                foreach (AnimationState state in animation)
                {
                    AddClip(state.clip);
                }
            }
        }
    }

    /// <summary>
    /// Add one animation clip
    /// </summary>
    /// <param name="clip">Clip.</param>
    public void AddClip(AnimationClip clip)
    {
        // A clip whose name matches an existing one takes that slot, and the order is kept. If
        // names repeat, the last match is replaced.
        ArrayList list = new ArrayList(animations);
        int replacingIndex = -1;
        for (int i = 0; i < animations.Length; i++)
        {
            if (animations[i].name == clip.name)
            {
                replacingIndex = i;
            }
        }
        if (clip.name == "run" && !steppedClips.Contains(clip))
        {
            // Step events are placed at 1/8 and 5/8 of the cycle. For example, a 0.8 s clip fires
            // LeftFoot at 0.1 s and RightFoot at 0.5 s. The event held in leftFoot calls
            // RightFoot, and the one in rightFoot calls LeftFoot.
            leftFoot.time = 5f * clip.length / 8f;
            leftFoot.functionName = "RightFoot";
            leftFoot.messageOptions = SendMessageOptions.DontRequireReceiver;
            rightFoot.time = clip.length / 8f;
            rightFoot.functionName = "LeftFoot";
            rightFoot.messageOptions = SendMessageOptions.DontRequireReceiver;
            clip.AddEvent(leftFoot);
            clip.AddEvent(rightFoot);
            steppedClips.Add(clip);
        }
        else if (clip.name == "walk" && !steppedClips.Contains(clip))
        {
            // Same 1/8 and 5/8 timing as run, using a separate pair of event objects.
            leftWalkFoot.time = 5f * clip.length / 8f;
            leftWalkFoot.functionName = "RightFoot";
            leftWalkFoot.messageOptions = SendMessageOptions.DontRequireReceiver;
            rightWalkFoot.time = clip.length / 8f;
            rightWalkFoot.functionName = "LeftFoot";
            rightWalkFoot.messageOptions = SendMessageOptions.DontRequireReceiver;
            clip.AddEvent(leftWalkFoot);
            clip.AddEvent(rightWalkFoot);
            steppedClips.Add(clip);
        }
        if (replacingIndex == -1)
        {
            list.Add(clip);
        } else {
            list[replacingIndex] = clip;
        }
        // A new array is made on every call, so arrays handed out earlier do not change.
        animations = (AnimationClip[])list.ToArray(typeof(AnimationClip));
    }

    /// <summary>
    /// Update the torso mesh
    /// </summary>
    public void UpdateTorsoMesh()
    {
        if (torsoMesh)
        {
            avatarTorso = (GameObject)Instantiate(torsoMesh, Vector3.zero, Quaternion.identity);
            avatarTorso.transform.parent = transform;
            avatarTorso.transform.localPosition = Vector3.zero;
            avatarTorso.transform.localRotation = Quaternion.identity;
            RecursiveSetLayer(avatarTorso, gameObject.layer);
            Renderer re = (Renderer)avatarTorso.GetComponentInChildren(typeof(Renderer));
            // Part renderers are hidden, because the parts only act as sources for the combined
            // mesh.
            re.enabled = false;
        }
    }

    /// <summary>
    /// Update the head mesh
    /// </summary>
    public void UpdateHeadMesh()
    {
        if (headMesh)
        {
            avatarHead = (GameObject)Instantiate(headMesh, Vector3.zero, Quaternion.identity);
            avatarHead.transform.parent = transform;
            avatarHead.transform.localPosition = Vector3.zero;
            avatarHead.transform.localRotation = Quaternion.identity;
            RecursiveSetLayer(avatarHead, gameObject.layer);
            Renderer re = (Renderer)avatarHead.GetComponentInChildren(typeof(Renderer));
            re.enabled = false;
        }
    }

    /// <summary>
    /// Update the legs mesh
    /// </summary>
    public void UpdateLegsMesh()
    {
        if (legsMesh)
        {
            avatarLegs = (GameObject)Instantiate(legsMesh, Vector3.zero, Quaternion.identity);
            avatarLegs.transform.parent = transform;
            avatarLegs.transform.localPosition = Vector3.zero;
            avatarLegs.transform.localRotation = Quaternion.identity;
            RecursiveSetLayer(avatarLegs, gameObject.layer);
            Renderer re = (Renderer)avatarLegs.GetComponentInChildren(typeof(Renderer));
            re.enabled = false;
        }
    }

    /// <summary>
    /// Update the hair mesh
    /// </summary>
    public void UpdateHairMesh()
    {
        if (hairMesh)
        {
            avatarHair = (GameObject)Instantiate(hairMesh, Vector3.zero, Quaternion.identity);
            avatarHair.transform.parent = transform;
            avatarHair.transform.localPosition = Vector3.zero;
            avatarHair.transform.localRotation = Quaternion.identity;
            RecursiveSetLayer(avatarHair, gameObject.layer);
            Renderer re = (Renderer)avatarHair.GetComponentInChildren(typeof(Renderer));
            re.enabled = false;
        }
    }

    /// <summary>
    /// Update the avatar
    /// </summary>
    /// <returns>The enumerator.</returns>
    public IEnumerator UpdateAvatar()
    {
        // The mesh and texture rebuild only runs while fewer than 25 avatars are enabled, or when
        // this avatar already has a combined mesh. The right hand lookup runs in every case.
        if(avatarCount < AvatarMaxCount || combinedAvatar != null){
            if(animator != null){
                // Stop all clips before the part meshes are swapped out beneath the animator.
                animator.Stop();
            }
            UpdateMesh();
            // Wait for the texture and combine step to finish before looking up the hand, so the
            // lookup sees the new hierarchy.
            yield return StartCoroutine(UpdateTextures());
        }
        UpdateRightHand();
    }
    /// <summary>
    /// Update the right hand
    /// </summary>
    public void UpdateRightHand()
    {
        // This is a fixed bone path under the Hips root. If the rig uses other names, Find returns
        // null and rightHand becomes null.
        rightHand = transform.Find("Hips/Spine/Spine1/Spine2/Spine3/RightShoulder/RightArm/RightForeArm/RightForeArmRoll/RightHand");
    }

    /// <summary>
    /// Update the mesh
    /// </summary>
    public void UpdateMesh()
    {
        if (avatarHead != null) {
            Destroy(avatarHead);
        }
        if (avatarTorso != null) {
            Destroy(avatarTorso);
        }
        if (avatarLegs != null) {
            Destroy(avatarLegs);
        }
        if (avatarHair != null) {
            Destroy(avatarHair);
        }

        // Destroy takes effect at the end of the frame. Clearing the fields now means the
        // UpdateXMesh calls below never see the old parts.
        avatarHead = avatarTorso = avatarLegs = avatarHair = null;

        UpdateTorsoMesh ();
        UpdateHeadMesh ();
        UpdateLegsMesh (); 
        UpdateHairMesh ();
    }

    /// <summary>
    /// Update the textures
    /// </summary>
    /// <returns>The textures.</returns>
    public IEnumerator UpdateTextures()
    {
        // Combining only happens when all four parts were made. If any prefab is unset, the step
        // is skipped and only idle is started.
        if (avatarTorso != null && avatarHair != null && avatarHead != null && avatarLegs!= null) {
            yield return StartCoroutine(CombineMeshes());
        }
        // Clearing playing lets the next FadeAnimation crossfade again, even to the clip that was
        // playing before the rebuild.
        playing = "";
        PlayAnimation("idle");
        GC.Collect();
    }

    /// <summary>
    /// Sets the texture in the avatar
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="texture">Texture.</param>
    public void SetTexture(string key, Texture2D texture)
    {
        switch (key)
        {
            case "arms":
                arms = texture;
                break;
            case "face":
                face = texture;
                break;
            case "bottom":
                pants = texture;
                break;
            case "top":
                shirt = texture;
                break;
            case "skin":
                legs = texture;
                break;
            case "eyecolor":
                eyes = texture;
                break;
            case "haircolor":
                hair = texture;
                break;
            case "shoes":
                shoes = texture;
                break;
        }
        // store the texture in the avatar texture collection
        textures[key] = texture;
        // hide the texture from the hierarchy
        if(texture != null) texture.hideFlags = HideFlags.HideInHierarchy;
    }

    /// <summary>
    /// Gets a texture from the avatar
    /// </summary>
    /// <returns>The texture.</returns>
    /// <param name="key">Key.</param>
    public Texture2D GetTexture(string key)
    {
        Texture2D ret = null;
        if (textures.ContainsKey(key))
        {
            ret = textures[key];
        }
        return ret;
    }
    /// <summary>
    /// Clears the textures
    /// </summary>
    public void ClearTextures()
    {
        textures.Clear();
    }
    /// <summary>
    /// Texture the names in the avatar
    /// </summary>
    /// <returns>The names.</returns>
    public ArrayList TextureNames()
    {
        return new ArrayList(textures.Keys);
    }
    /// <summary>
    /// Empties all the textures
    /// </summary>
    public void EmptyTextures()
    {
        textures.Clear();
    }

    /// <summary>
    /// Rucursive the set layer.
    /// </summary>
    /// <param name="sobject">Sobject.</param>
    /// <param name="layer">Layer.</param>
    public void RecursiveSetLayer(GameObject sobject, int layer)
    {
        // Sets the layer on the whole subtree, so camera culling and raycast masks treat every
        // child the same as its root.
        sobject.layer = layer;
        foreach (Transform child in sobject.transform)
        {
            RecursiveSetLayer(child.gameObject, layer);
        }
    }

    void OnApplicationQuit() {
        // Clear the flag first, then wake the thread, so it sees the stop request at once and does
        // not sleep out the rest of its one-second wait.
        runThread = false;
        WakeCombiner();
    }

    /// <summary>
    /// Processes the father's bone transforms to skin an instance of an object.
    /// This mesh can then be used to combine all the main avatar body parts into one combined mesh, 
    /// </summary>
    /// <returns>Null to continue after the next rendering pass</returns>
    public IEnumerator CombineMeshes()
    {
        // Each part must have a SkinnedMeshRenderer in its children. Only submesh 0 of each part
        // is combined, in the order head, hair, torso, legs.
        MeshCombineInstance[] tc = new MeshCombineInstance[] {
                new MeshCombineInstance(avatarHead.GetComponentInChildren<SkinnedMeshRenderer>(), 0, myBones, myWeights),
                new MeshCombineInstance(avatarHair.GetComponentInChildren<SkinnedMeshRenderer>(), 0, myBones, myWeights),
                new MeshCombineInstance(avatarTorso.GetComponentInChildren<SkinnedMeshRenderer>(), 0, myBones, myWeights),
                new MeshCombineInstance(avatarLegs.GetComponentInChildren<SkinnedMeshRenderer>(), 0, myBones, myWeights)
            };
        // pile up the results into a package of mesh instances
        MeshCombineUtility2.MeshInstance[] instances = new MeshCombineUtility2.MeshInstance[tc.Length];
        for (var i = 0; i < tc.Length; i++) {
            var ins = new MeshCombineUtility2.MeshInstance();
            ins.meshInstanceID = tc[i].meshInstanceID;
            ins.renderer = tc[i].renderer;
            ins.subMeshIndex = tc[i].subMeshIndex;
            ins.transform = tc[i].transform;
            instances[i] = ins;
        }
        // put the request for processing on the request queue and wake up the combiner thread
        lock (toCombine) toCombine.Enqueue(new MeshCombineJob(this, instances));
        WakeCombiner();
        // The coroutine only waits one frame. The mesh is built on the combiner thread afterwards,
        // so it may not be ready when this returns.
        yield return null;
    }

    private void WakeCombiner() {
        combinerEvent.Set();
    }

    /// <summary>
    /// Initializes the animations.
    /// </summary>
    public void InitializeAnimations()
    {
        if (animator != null)
        {
            animator.Stop();
            // Clips default to looping. The one-shot clips below override this with WrapMode.Once.
            animator.wrapMode = WrapMode.Loop;
            if (animations == null)
            {
                animations = new AnimationClip[0];
            }
            foreach (AnimationClip clip in animations)
            {
                if (clip != null)
                {
                    animator.AddClip(clip, clip.name);
                    if (clip.name == "blink")
                    {
                        // On a higher layer a clip overrides the lower layers while it plays.
                        // Blink is on 4, throw on 5, and snowball hit on 6, so these sit above
                        // jumps, lands and the default layer 2, and above kick on 3.
                        animator[clip.name].layer = 4;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else if (clip.name == "rightjump" || clip.name == "leftjump" || clip.name == "idlejump")
                    {
                        animator[clip.name].layer = 2;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else if (clip.name == "rightland" || clip.name == "leftland" || clip.name == "idleland")
                    {
                        animator[clip.name].layer = 2;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else if (clip.name == "kick")
                    {
                        animator[clip.name].layer = 3;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else if (clip.name == "throw")
                    {
                        animator[clip.name].layer = 5;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else if (clip.name == "snowballhit")
                    {
                        animator[clip.name].layer = 6;
                        animator[clip.name].wrapMode = WrapMode.Once;
                    }
                    else
                    {
                        // Any other clip shares layer 2 with jumps and lands and loops, so a
                        // crossfade between them fades out the others.
                        animator[clip.name].layer = 2;
                    }
                }
            }
        }
    }
    #region Step callbacks
    /// <summary>
    /// Callback for left foot step
    /// </summary>
    void LeftFoot()
    {
        // LeadFoot is static, so the last step of any avatar sets it for all of them.
        LeadFoot = Side.Right;
		if (leftStep != null)
        {
            // Volume is 0.15 × 0.8 to 1.2, which gives 0.12 to 0.18. PlayClipAtPoint uses a
            // temporary source at the avatar's position.
            AudioSource.PlayClipAtPoint(leftStep, me.position, stepVolume * UnityEngine.Random.Range(0.8f, 1.2f));
        }
    }
    /// <summary>
    /// Callback for right foot step
    /// </summary>
    void RightFoot()
    {
        LeadFoot = Side.Left;
		if (rightStep != null)
        {
            // The right step varies more widely: 0.15 × 0.5 to 1.5 gives 0.075 to 0.225.
            AudioSource.PlayClipAtPoint(rightStep, me.position, stepVolume * UnityEngine.Random.Range(0.5f, 1.5f));
        }
    }
    #endregion
    /// <summary>
    /// Destroies the combination.
    /// </summary>
	public void DestroyCombination()
	{
		if (combinedAvatar != null) {
			var combinedRenderer = (SkinnedMeshRenderer)combinedAvatar.GetComponent(typeof(SkinnedMeshRenderer));
			// The mesh and the texture are destroyed before the object, because they are reached
			// through its renderer. Passing true allows them to be destroyed even when they are
			// assets.
			DestroyImmediate (combinedRenderer.sharedMesh, true);
			DestroyImmediate (combinedRenderer.material.mainTexture, true);
			DestroyImmediate (combinedAvatar);		
		}
	}
	/// <summary>
    /// Destroys the parts.
    /// </summary>
	public void DestroyParts()
	{
		DestroyImmediate(avatarHead);
		DestroyImmediate(avatarLegs);
		DestroyImmediate(avatarTorso);
		DestroyImmediate(avatarHair);
		// The fields are cleared so later null checks in UpdateMesh and UpdateTextures see no
		// parts.
		avatarHair = avatarTorso = avatarLegs = avatarHead = null;
	}
}
