/*
 * Lets a player paint on the texture shown on Plane by aiming the centre of DrawCam's view at it.
 * Each frame a ray from the viewport centre finds the texel under it, and while drawing is active
 * the selected BrushType writes into textureNew. Drawing starts only after the button has been
 * held on one texel for tSens seconds. Releasing after drawing stores the canvas in an undo
 * history of reversed pixel copies, which Undo and Redo step through with history_id. Box, circle
 * and line previews are redrawn on each move after the previous preview is restored from Points,
 * and pictures received through the syncPics RPC are size-checked before they are shown on a level
 * plane.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DrawLocal : MonoBehaviour
{
    [System.Serializable]
    public class Saved_PointsClass
    {
        public List<PointClass> Points;
    }

    [System.Serializable]
    public class PointClass
    {
        /// <summary>
        /// Colour the texel had before a shape preview covered it; Undo_Points writes it back.
        /// </summary>
        public Color pr_color;
        public Color nx_color;
        public int pos_x;
        public int pos_y;
    }

    public GameObject Plane;
    public Player p;
    public float time;
    public float Timer = 0.005f;

    private float nextTimeUpdate;
    public byte[] Pics;

    public bool isCanAcivate = true;

    public bool canVote;
    public GameObject moneta;
    public Animator animBody;
    public Camera DrawCam;

    public Animator anim_hand;
    public LayerMask lmask;
    public Texture2D textureNew;

    public Color color;

    Color click_color;

    public bool isDraw;
    /// <summary>
    /// Texel under the viewport centre from the last ray that hit; it keeps its value on frames
    /// where the ray misses.
    /// </summary>
    private int ImageX;
    private int ImageY;
    /// <summary>
    /// Index into Tool_Objects of the tool shown now; Set_Tool hides this one before showing the
    /// next.
    /// </summary>
    private int Tool;
    /// <summary>
    /// Edge length in texels of the pen and eraser square, and the thickness of lines and box
    /// edges.
    /// </summary>
    public int Tool_Size;

    public BrushType Type;

    public int sizeX;
    public int sizeY;
    public int Spray_Speed;

    /// <summary>
    /// Texel where the current press began; shapes are drawn from here to Last_Pos.
    /// </summary>
    Vector2 First_Pos;
    /// <summary>
    /// Texel of the latest shape redraw; a shape is redrawn only when the hit texel differs from
    /// it.
    /// </summary>
    Vector2 Last_Pos;

    public GameObject[] Tool_Objects;


    public AudioClip fxFill;
    public AudioClip fxBomb;
    public AudioClip fxUndoRedo;

    /// <summary>
    /// Cooldown in seconds shared by Fill and Bomb; either action fires only once it is below zero.
    /// </summary>
    public float Timer_One;

    /// <summary>
    /// Seconds since start, summed from Time.deltaTime, used to time how long the button is held.
    /// </summary>
    float gameTimer;
    float pressTime;
    /// <summary>
    /// Set on the first held frame of a press, so pressTime and First_Pos are taken once per press.
    /// </summary>
    bool first;

    Vector2 firstPress;

    /// <summary>
    /// Seconds the button must be held on one texel before drawing begins.
    /// </summary>
    public float tSens=0.6f;

    public bool rayCast;

    /// <summary>
    /// Texels of the current shape preview. Undo_Points restores them newest first, so if a texel
    /// appeared twice its first entry, the colour before the preview, wins.
    /// </summary>
    public List<PointClass> Points;

    /// <summary>
    /// Undo history with the newest entry last; each entry holds the canvas pixels in reversed
    /// order.
    /// </summary>
    public List<Texture2D> savedTextures;

    /// <summary>
    /// Steps back from the newest history entry that the canvas shows, 0 meaning the newest; the
    /// entry shown is savedTextures[Count - 1 - history_id].
    /// </summary>
    int history_id = 0;

    void Start()
    {
        // The canvas starts white and is stored as the first history entry, so Undo has a base to
        // return to.
        textureNew = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        textureNew.filterMode = FilterMode.Point;
        Plane.GetComponent<Renderer>().material.mainTexture = textureNew;

        //Reset
        textureNew.FloodFillArea(ImageX, ImageY, Color.white);
        textureNew.Apply();

        SaveImage();
    }

    public void ResetImage()
    {
        //Reset
        textureNew.SetPixels32(Enumerable.Repeat((Color32)Color.white, sizeX * sizeY).ToArray());
        textureNew.Apply();

        // Storing the blank canvas as a new history entry lets Undo bring back the picture that
        // was cleared.
        SaveImage();
    }

    

    //=========================================

    void Add_Point(int _x, int _y, Color pr_c)
    {
        PointClass pc = new PointClass();

        pc.pr_color = pr_c;
        pc.pos_x = _x;
        pc.pos_y = _y;

        Points.Add(pc);
    }

    void Undo_Points()
    {
        for (int i = Points.Count - 1; i >= 0; i--)
        {
            textureNew.SetPixel(Points[i].pos_x, Points[i].pos_y, Points[i].pr_color);
        }

        textureNew.Apply();

        // Clearing after restoring means a second call does nothing, and the next preview starts a
        // fresh record.
        Points.Clear();
    }

    //=============================================

    void Update()
    {
        gameTimer += Time.deltaTime;

        // The ray goes through the centre of DrawCam's view, not the pointer, so aiming the camera
        // picks the texel.
        Ray ray = DrawCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        // We need to actually hit an object
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, lmask))
        {
            if (hit.collider != null)
            {
                rayCast = true;
            }
            // Converts the hit's texture coordinate (0 to 1) to a texel index: 0.25 on a 512-wide
            // canvas gives ImageX 128.
            ImageX = (int)(hit.textureCoord.x * textureNew.width);
            ImageY = (int)(hit.textureCoord.y * textureNew.height);

            if (isDraw)
            {
                switch (Type)
                {
                    //=======================
                    case BrushType.Pen:
                        
                        // The square grows right and up from the hit texel: Tool_Size 3 at (10,
                        // 20) covers x 10–12 and y 20–22.
                        for (int i = 0; i < Tool_Size; i++)
                        {
                            for (int u = 0; u < Tool_Size; u++)
                            {
                                textureNew.SetPixel(ImageX + i, ImageY + u, color);
                            }
                        }

                        textureNew.Apply();
                        break;
                    //=======================
                    case BrushType.Eraser:

                        // Same square as the pen, written in white, the colour the canvas is reset
                        // to.
                        for (int i = 0; i < Tool_Size; i++)
                        {
                            for (int u = 0; u < Tool_Size; u++)
                            {
                                textureNew.SetPixel(ImageX + i, ImageY + u, Color.white);
                            }
                        }

                        textureNew.Apply();

                        break;
                    //======================
                    case BrushType.Fill:

                        // For Fill and Bomb alike, while the button is held this branch and the
                        // countdown at the end of Update both subtract deltaTime, so the next
                        // action comes after about 1.5 s of holding; a Timer_One of exactly 0
                        // still waits one frame.
                        if (Timer_One < 0)
                        {
                            textureNew.FloodFillArea(ImageX, ImageY, color);
                            textureNew.Apply();

                            AudioManager.instance.PlaySound2D(fxFill);
                            Timer_One = 3f;
                        }
                        else
                        {
                            Timer_One -= Time.deltaTime;
                        }

                        break;
                    //=====================
                    case BrushType.Box:

                        // The old preview is restored from Points first, then the shape is drawn
                        // again from First_Pos to the new Last_Pos, recording each texel it
                        // covers.
                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Box();
                            textureNew.Apply();
                        }
                        break;
                    //=====================
                    case BrushType.Circle:

                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Circle();
                            textureNew.Apply();
                        }

                        break;
                    //=====================
                    case BrushType.Line:

                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Line();
                            textureNew.Apply();
                        }
                        break;
                    //=====================
                    case BrushType.Bomb:
                        // Like a fill, a blast sets Timer_One to 3, so holding the button does not
                        // clear the canvas every frame.
                        if (Timer_One < 0)
                        {
                            Bomb();
                            Timer_One = 3f;
                        }
                        else
                        {
                            Timer_One -= Time.deltaTime;
                        }
                        break;
                    case BrushType.Voiting:
                        // One vote per coin: it goes to the VoitPlane that was hit, and the coin
                        // is hidden. Anything else that is hit keeps the coin.
                        if (canVote && hit.collider.gameObject.GetComponent<VoitPlane>() != null)
                        {
                            hit.collider.gameObject.GetComponent<VoitPlane>().Vote();
                            canVote = false;
                            moneta.SetActive(false);
                        }
                        break;
                }
            }
        }
        else
        {
            rayCast = false;
        }

        if (ControlFreak2.CF2Input.GetMouseButton(0))
        {
            if (!first)
            {
                // Start of a press: time and texel are taken once, on the first frame the button
                // is seen held after a release.
                pressTime = gameTimer;
                First_Pos = new Vector2(ImageX, ImageY);
                first = true;
            }

            // Since both positions are integer texels, a squared distance under 0.1 means the
            // texel has not moved. With tSens 0.6 and a press at gameTimer 10.0, drawing starts on
            // the first frame past 10.6; once isDraw is set it stays set while held, so later
            // moves draw.
            if (gameTimer > pressTime + tSens && Vector2.SqrMagnitude(First_Pos - new Vector2(ImageX, ImageY)) < 0.1f)
            {
                isDraw = true;

                // In voting mode the hand plays its draw animation only while the coin is still
                // shown.
                if (Type == BrushType.Voiting)
                {
                    if (moneta.activeSelf)
                    {
                        anim_hand.SetBool("Draw", true);
                    }
                    else
                    {
                        anim_hand.SetBool("Draw", false);
                    }
                }
                else
                {
                    anim_hand.SetBool("Draw", true);
                }

                animBody.SetBool("paint", true);
            }
        }
        else
        {
            // GetMouseButtonUp is true only on the release frame; clearing Points there keeps the
            // last shape preview on the canvas, and SaveImage stores the stroke as one history
            // entry.
            if (isDraw && ControlFreak2.CF2Input.GetMouseButtonUp(0))
            {
                Points.Clear();
                SaveImage();
            }

            // Resetting first lets the next press record a new start time and texel.
            first = false;

            isDraw = false;
            anim_hand.SetBool("Draw", false);
            animBody.SetBool("paint", false);
        }


        // The cooldown runs down every frame, drawing or not, until it reaches zero or below.
        if (Timer_One > 0)
        {
            Timer_One -= Time.deltaTime;
        }
    }


    /// <summary>
    /// p here is the parameter, not the Player field; the texture is encoded to PNG bytes in Pics
    /// after the frame's rendering has finished.
    /// </summary>
    IEnumerator SendPics(Texture2D p)
    {
        yield return new WaitForEndOfFrame();
        Pics = p.EncodeToPNG();
    }

    [PunRPC]
    void syncPics(int pos, byte[] receivedByte)
    {
        // ElementAtOrDefault gives null for an index outside Planes, so a bad pos is dropped
        // instead of throwing.
        var plane = LevelManager.instance.Planes.ElementAtOrDefault(pos);
        if (plane == null || !FitsCanvas(receivedByte))
            return;

        Texture2D tex = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        tex.filterMode = FilterMode.Point;

        // LoadImage resizes tex to the PNG's own size, which is why FitsCanvas checks the size
        // beforehand. The own canvas, textureNew, is left as it is.
        tex.LoadImage(receivedByte);

        plane.GetComponent<Renderer>().material.mainTexture = tex;
    }

    /// <summary>
    /// Accepts the bytes only if they start with the 16-byte table below and the width and height
    /// that follow lie between 1 and the canvas size.
    /// </summary>
    private bool FitsCanvas(byte[] png)
    {
        byte[] header = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 };
        // At least 24 bytes are needed because width and height are read from indexes 16 to 23.
        if (png == null || png.Length < 24)
            return false;
        for (int i = 0; i < header.Length; i++)
        {
            if (png[i] != header[i])
                return false;
        }
        // Big-endian 32-bit values: bytes 0, 0, 2, 0 give 512; long keeps a first byte of 128 or
        // more from making the value negative.
        long w = ((long)png[16] << 24) | ((long)png[17] << 16) | ((long)png[18] << 8) | png[19];
        long h = ((long)png[20] << 24) | ((long)png[21] << 16) | ((long)png[22] << 8) | png[23];
        return w > 0 && h > 0 && w <= sizeX && h <= sizeY;
    }

    void SaveImage()
    {
        // Pixels are stored reversed; Undo and Redo reverse them again before writing them back,
        // so the two reversals cancel.
        Color32[] pixels = textureNew.GetPixels32();
        System.Array.Reverse(pixels);
        Texture2D newText = new Texture2D(sizeX, sizeY);
        newText.SetPixels32(pixels);
        newText.Apply();

        // After an undo, the entry on screen is copied, the whole history including the redo steps
        // is destroyed, and the list restarts as that copy plus the new entry; with five entries
        // and history_id 2, entry 2 is the one kept.
        if (history_id > 0)
        {
            // if undo was actis
            Color32[] _pixels = savedTextures[savedTextures.Count - (1 + history_id)].GetPixels32();
            Texture2D _newText = new Texture2D(sizeX, sizeY);
            _newText.SetPixels32(_pixels);
            _newText.Apply();

            foreach (Texture2D old in savedTextures)
            {
                Destroy(old);
            }
            savedTextures.Clear();
            savedTextures.Add(_newText);
            savedTextures.Add(newText);
        }
        else
        {
            // if undo not actice
            savedTextures.Add(newText);
        }

        // Each call adds at most one entry, so dropping the oldest keeps the history at 13
        // entries; the dropped texture is destroyed to free it.
        if (savedTextures.Count > 13)
        {
            Destroy(savedTextures[0]);
            savedTextures.RemoveAt(0);
        }
        // The new entry is now the one shown, so the step count returns to 0.
        history_id = 0;
    }

    public void Undo()
    {
        // Needs an entry older than the one shown: with 5 entries history_id can reach 4, which
        // shows entry 0.
        if (savedTextures.Count > history_id + 1)
        {
            history_id++;
            Color32[] pixels = savedTextures[savedTextures.Count - (1 + history_id)].GetPixels32();
            System.Array.Reverse(pixels);
            textureNew.SetPixels32(pixels);
            textureNew.Apply();

            AudioManager.instance.PlaySound2D(fxUndoRedo);
        }
    }

    public void Redo()
    {
        // Moves one step toward the newest entry; at history_id 0 there is nothing to redo.
        if (history_id > 0 && savedTextures.Count > 1)
        {
            history_id--;
            Color32[] pixels = savedTextures[savedTextures.Count - (1 + history_id)].GetPixels32();
            System.Array.Reverse(pixels);
            textureNew.SetPixels32(pixels);
            textureNew.Apply();

            AudioManager.instance.PlaySound2D(fxUndoRedo);
        }
    }

    public void SetTool(int i)
    {
        // The current hand is told to play its end animation, and the swap waits a second for it.
        anim_hand.SetBool("End", true);
        StartCoroutine(Set_Tool(i));
    }

    IEnumerator Set_Tool(int i)
    {
        yield return new WaitForSeconds(1f);
        // Tool still names the old tool here, so it is hidden before Tool is set to i; i must be a
        // valid index into Tool_Objects.
        Tool_Objects[Tool].SetActive(false);
        Tool_Objects[i].SetActive(true);

        Tool = i;
        // Later animation calls go to the new tool's Animator.
        anim_hand = Tool_Objects[i].GetComponent<Animator>();
    }

    public void SetToolSize(int i)
    {
        Tool_Size = i;
    }

    public void Bomb()
    {
        // Writes white into every texel one at a time.
        for (int k = 0; k < sizeX; k++)
        {
            for (int u = 0; u < sizeY; u++)
            {
                textureNew.SetPixel(k, u, Color.white);
            }
        }

        // history_id is zeroed before SaveImage so it takes the plain add path on the emptied list
        // instead of indexing into it; Undo cannot go back past the blast.
        history_id = 0;
        textureNew.Apply();
        foreach (Texture2D old in savedTextures)
        {
            Destroy(old);
        }
        savedTextures.Clear();
        SaveImage();

        // No blast sound in voting mode.
        if (Type != BrushType.Voiting)
        {
            AudioManager.instance.PlaySound2D(fxBomb);
        }
    }

    void Draw_Line()
    {
        // Samples the segment at t = 0, 0.01 … 0.99, so Last_Pos itself is not sampled and samples
        // lie 1/100 of the length apart, e.g. 3 texels on a 300-texel line.
        for (int i = 0; i < 100; i++)
        {
            Vector2 _pos = Vector2.Lerp(First_Pos, Last_Pos, 0.01f * i);

            // Thickness runs along the diagonal: Tool_Size 3 at sample (10, 20) sets (10, 20),
            // (11, 21) and (12, 22).
            for (int y = 0; y < Tool_Size; y++)
            {
                // Skips a texel equal to the last one recorded; a repeat further back is undone
                // by Undo_Points, which restores newest first.
                if (Points.Count > 0)
                {
                    if ((Points[Points.Count - 1].pos_x != (int)_pos.x + y) ||
                        (Points[Points.Count - 1].pos_y != (int)_pos.y + y))
                    {
                        Add_Point((int)_pos.x + y, (int)_pos.y + y,
                                  textureNew.GetPixel((int)_pos.x + y, (int)_pos.y + y));
                    }
                }
                else
                {
                    Add_Point((int)_pos.x + y, (int)_pos.y + y,
                              textureNew.GetPixel((int)_pos.x + y, (int)_pos.y + y));
                }

                textureNew.SetPixel((int)_pos.x + y, (int)_pos.y + y, color);
            }
        }
    }

    void Draw_Circle()
    {
        // Half the horizontal and half the vertical extent, cut to whole texels before halving;
        // the smaller is the radius and the midpoint is the centre. First (10, 10) and Last (30,
        // 20) give R_l 10, R_h 5, so radius 5 around (20, 15).
        int R_l = (int)Vector2.Distance(First_Pos, new Vector2(Last_Pos.x, First_Pos.y)) / 2;
        int R_h = (int)Vector2.Distance(First_Pos, new Vector2(First_Pos.x, Last_Pos.y)) / 2;
        Vector2 C_Pos = Vector2.Lerp(First_Pos, Last_Pos, 0.5f);

        if (R_l > R_h)
        {
            // Every texel of the canvas is tested; those whose distance to the centre, cut to an
            // integer, equals the radius form a ring about one texel wide, whatever Tool_Size is.
            for (int i = 0; i < sizeX; i++)
            {
                for (int u = 0; u < sizeY; u++)
                {
                    if ((int)Vector2.Distance(new Vector2(i, u), C_Pos) == R_h)
                    {
                        Add_Point(i, u, textureNew.GetPixel(i, u));
                        textureNew.SetPixel(i, u, color);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < sizeX; i++)
            {
                for (int u = 0; u < sizeY; u++)
                {
                    if ((int)Vector2.Distance(new Vector2(i, u), C_Pos) == R_l)
                    {
                        Add_Point(i, u, textureNew.GetPixel(i, u));
                        textureNew.SetPixel(i, u, color);
                    }
                }
            }
        }
    }

    void Draw_Box()
    {
        // Edges are drawn per quadrant of Last_Pos relative to First_Pos, each Tool_Size thick and
        // offset by i from the corner lines; if the x or y values are equal no branch runs and
        // only the point at Last_Pos is drawn.
        if (First_Pos.x < Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                // With Tool_Size 1, First (10, 10) and Last (20, 15), the sides cover (10, 10–14)
                // and (20, 10–14) and the horizontal edges (10–19, 15) and (10–19, 10).
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (Last_Pos.y - First_Pos.y); u++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + u,
                                  textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + u));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + u, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + u,
                                  textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + u));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + u, color);
                    }
                }

                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (Last_Pos.x - First_Pos.x); u++)
                    {
                        Add_Point((int)First_Pos.x + u, (int)Last_Pos.y - i,
                                  textureNew.GetPixel((int)First_Pos.x + u, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x + u, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x + u, (int)First_Pos.y + i,
                                  textureNew.GetPixel((int)First_Pos.x + u, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x + u, (int)First_Pos.y + i, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (First_Pos.y - Last_Pos.y); u++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y - u,
                                  textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - u));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - u, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - u,
                                  textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - u));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - u, color);
                    }
                }

                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (Last_Pos.x - First_Pos.x); u++)
                    {
                        Add_Point((int)First_Pos.x + u, (int)Last_Pos.y - i,
                                  textureNew.GetPixel((int)First_Pos.x + u, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x + u, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x + u, (int)First_Pos.y + i,
                                  textureNew.GetPixel((int)First_Pos.x + u, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x + u, (int)First_Pos.y + i, color);
                    }
                }
            }
        }

        if (First_Pos.x > Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (Last_Pos.y - First_Pos.y); u++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + u,
                                  textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + u));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + u, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y + u,
                                  textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y + u));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y + u, color);
                    }
                }

                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (First_Pos.x - Last_Pos.x); u++)
                    {
                        Add_Point((int)First_Pos.x - u, (int)Last_Pos.y - i,
                                  textureNew.GetPixel((int)First_Pos.x - u, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - u, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x - u, (int)First_Pos.y + i,
                                  textureNew.GetPixel((int)First_Pos.x - u, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - u, (int)First_Pos.y + i, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (First_Pos.y - Last_Pos.y); u++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y - u,
                                  textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y - u));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y - u, color);

                        Add_Point((int)Last_Pos.x + i, (int)First_Pos.y - u,
                                  textureNew.GetPixel((int)Last_Pos.x + i, (int)First_Pos.y - u));
                        textureNew.SetPixel((int)Last_Pos.x + i, (int)First_Pos.y - u, color);
                    }
                }

                for (int i = 0; i < Tool_Size; i++)
                {
                    for (int u = 0; u < (First_Pos.x - Last_Pos.x); u++)
                    {
                        Add_Point((int)First_Pos.x - u, (int)Last_Pos.y - i,
                                  textureNew.GetPixel((int)First_Pos.x - u, (int)Last_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - u, (int)Last_Pos.y - i, color);

                        Add_Point((int)First_Pos.x - u, (int)First_Pos.y + i,
                                  textureNew.GetPixel((int)First_Pos.x - u, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - u, (int)First_Pos.y + i, color);
                    }
                }
            }
        }

        // The loops stop one short of Last_Pos in both axes, so the corner at Last_Pos, (20, 15)
        // in the example above, is set here.
        Add_Point((int)Last_Pos.x, (int)Last_Pos.y, textureNew.GetPixel((int)Last_Pos.x, (int)Last_Pos.y));
        textureNew.SetPixel((int)Last_Pos.x, (int)Last_Pos.y, color);
    }
}
