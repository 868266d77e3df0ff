/*
 * Lets the owning client paint on a canvas texture and shares that canvas with the other players.
 * Each frame the owner raycasts from the centre of DrawCam onto masked surfaces, turns the hit's
 * texture coordinate into a pixel, and applies the current BrushType while isDraw holds. Box,
 * Circle and Line redraw a preview each time that pixel changes, using Points to restore whatever
 * the previous preview covered. Releasing the button commits the stroke through SaveImage into a
 * history of up to 20 snapshots, which Undo and Redo step through with history_id. Every few
 * seconds the owner sends the canvas as PNG, and receivers check its header in syncPics before
 * loading it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using ControlFreak2;

public class Draw : MonoBehaviour {

    public Player p;
    public float Timer = 0.005f;
    /// <summary>
    /// Seconds the button must be held, with the cursor on the same pixel, before a stroke starts;
    /// see the press check in Update.
    /// </summary>
    [SerializeField]
    private float tSens = 0.35f;

    /// <summary>
    /// Running clock for the periodic PNG sync; nextTimeUpdate holds the time of the next send.
    /// </summary>
    public float time;
    float nextTimeUpdate = 0f;

    /// <summary>
    /// Last PNG encoding of textureNew that was sent to the other clients.
    /// </summary>
    public byte[] Pics;

    public bool canVote = false;

    public GameObject moneta;
    public Animator animBody;

    //Mine
    public PhotonView pview;

    // Draw
    public Camera DrawCam;
    public Animator anim_hand;
    public LayerMask lmask;
    /// <summary>
    /// Canvas pixels. The owner creates the texture at sizeX by sizeY in Awake, and other clients
    /// receive theirs through syncPics.
    /// </summary>
    public Texture2D textureNew;
    public Color color;
    Color click_color;
    /// <summary>
    /// isDraw is true while a stroke is in progress, and every tool case in Update acts only while
    /// it is set.
    /// </summary>
    bool isDraw, isErase;

    public bool canPaint;

    // Tools
    int ImageX = 0;
    int ImageY = 0;

    int Tool = 0;
    /// <summary>
    /// Side length in pixels of the Pen and Eraser square, and the thickness used by Line and Box.
    /// A value of zero makes Pen, Eraser and Line paint nothing.
    /// </summary>
    public int Tool_Size = 0;
    public BrushType Type;

    public int sizeX;
    public int sizeY;
    public int Spray_Speed;

    /// <summary>
    /// First_Pos is the pixel where the current press began and anchors Box, Circle and Line;
    /// Last_Pos is the latest pixel those tools drew to.
    /// </summary>
    Vector2 First_Pos, Last_Pos; //Pos For Tools

    public GameObject[] Tool_Objects;

    //Sounds FX
    public AudioClip fxFill;
    public AudioClip fxBomb;
    public AudioClip fxUndoRedo;

    /// <summary>
    /// Cooldown in seconds for the Fill tool; a fill only fires while this value is negative.
    /// </summary>
    public float Timer_One;
    /// <summary>
    /// gameTimer accumulates frame time. pressTime stores its value when the current press began,
    /// and first marks that this press was already seen.
    /// </summary>
    float gameTimer;
    float pressTime;
    bool first;
    Vector2 firstPress;

    #region Points Saving

    /// <summary>
    /// One pixel changed by a shape preview, stored with the color it had before so that
    /// Undo_Points can put it back.
    /// </summary>
    [Serializable]
    public class PointClass
    {
        public Color pr_color, nx_color; //previous_color and next_color
        public int pos_x, pos_y;
    }

    [Serializable]
    public class Saved_PointsClass
    {
        public List<PointClass> Points;
    }

    /// <summary>
    /// Pixels touched by the current shape preview, in the order they were painted. The list is
    /// cleared on release, so the last preview stays on the canvas.
    /// </summary>
    public List<PointClass> Points;

    /// <summary>
    /// Snapshots of the canvas with reversed pixel order, newest last and capped at 20. history_id
    /// counts how many steps back from the newest snapshot the canvas currently shows.
    /// </summary>
    public List<Texture2D> savedTextures;
    int history_id = 0;

    #endregion

    void Awake()
    {
        // Only the owning client creates a canvas here; other clients get theirs from syncPics.
        if (!pview.isMine)
            return;

        textureNew = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        textureNew.filterMode = FilterMode.Point;

        // Paints the new texture white starting from pixel (0,0), then records it as the oldest
        // history entry.
        textureNew.FloodFillArea(ImageX, ImageY, Color.white);
        textureNew.Apply();

        SaveImage();
    }

    public bool isCanAcivate = true;

    /// <summary>
    /// Whites out the canvas in a single SetPixels32 call, which needs the texture to be exactly
    /// sizeX by sizeY. The blank canvas is stored as a new snapshot and older ones are kept, so
    /// Undo can return to the earlier drawing.
    /// </summary>
    public void ResetImage()
    {
        textureNew.SetPixels32(Enumerable.Repeat((Color32)Color.white, sizeX * sizeY).ToArray());
        textureNew.Apply();
        SaveImage();
    }

    void Add_Point(int _x, int _y, Color pr_c)
    {
        PointClass p = new PointClass();
        p.pr_color = pr_c;
        p.pos_x = _x;
        p.pos_y = _y;
        Points.Add(p);
    }

    /// <summary>
    /// Restores the recorded pixels newest first, so a pixel recorded twice ends on its earliest,
    /// original color. For example, if (5,5) was logged as white and then as red, red is written
    /// first and white last.
    /// </summary>
    void Undo_Points()
    {
        for (int i = Points.Count - 1; i >= 0; i--)
        {
            textureNew.SetPixel(Points[i].pos_x, Points[i].pos_y, Points[i].pr_color);
        }
        textureNew.Apply();
        Points.Clear();
    }


    #region Updates
    void Update()
    {
        if (!pview.isMine)
            return;

        gameTimer += Time.deltaTime;

        // The ray passes through the centre of DrawCam's view, so painting follows where the
        // camera points rather than the cursor.
        Ray m_Ray = DrawCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit hitInfo;

        if (Physics.Raycast(m_Ray, out hitInfo, Mathf.Infinity, lmask))
        {
            // Texture coordinates in 0..1 are scaled to pixels and truncated; for example u = 0.5
            // on a 512-wide texture gives ImageX = 256. Unity only fills textureCoord for mesh
            // colliders, and EnablePlane switches those on.
            ImageX = (int)(hitInfo.textureCoord.x * textureNew.width);
            ImageY = (int)(hitInfo.textureCoord.y * textureNew.height);

            // ImageX and ImageY update on any hit, but the tools run only on colliders tagged
            // Plane and only while a stroke is active.
            if (hitInfo.collider.CompareTag("Plane") && isDraw)
            {
                switch (Type)
                {
                    case BrushType.Pen:
                        // Paints a Tool_Size square that grows right and up from the hit pixel;
                        // for example size 3 at (10,20) covers x 10 to 12 and y 20 to 22.
                        for (int m = 0; m < Tool_Size; m++)
                        {
                            for (int jj = 0; jj < Tool_Size; jj++)
                            {
                                textureNew.SetPixel(ImageX + m, ImageY + jj, color);
                            }
                        }
                        textureNew.Apply();
                        break;

                    case BrushType.Eraser:
                        for (int m = 0; m < Tool_Size; m++)
                        {
                            for (int jj = 0; jj < Tool_Size; jj++)
                            {
                                textureNew.SetPixel(ImageX + m, ImageY + jj, Color.white);
                            }
                        }
                        textureNew.Apply();
                        break;

                    case BrushType.Fill:
                        // Fills at most once per 1.3 s while the button is held; the cooldown also
                        // counts down at the end of Update.
                        if (Timer_One < 0)
                        {
                            textureNew.FloodFillArea(ImageX, ImageY, color);
                            textureNew.Apply();
                            AudioManager.instance.PlaySound2D(fxFill);
                            Timer_One = 1.3f;
                        }
                        else
                        {
                            Timer_One -= Time.deltaTime;
                        }
                        break;

                    case BrushType.Box:
                        // Shape tools redraw only when the hit pixel changes. The old preview is
                        // undone from Points, then the shape from First_Pos to the new Last_Pos is
                        // drawn and recorded.
                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Box();
                            textureNew.Apply();
                        }
                        break;

                    case BrushType.Circle:
                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Circle();
                            textureNew.Apply();
                        }
                        break;

                    case BrushType.Line:
                        if (Last_Pos != new Vector2(ImageX, ImageY))
                        {
                            Last_Pos = new Vector2(ImageX, ImageY);
                            Undo_Points();
                            Draw_Line();
                            textureNew.Apply();
                        }
                        break;

                    // Runs on every frame the stroke lasts, wiping the canvas and the history each
                    // time.
                    case BrushType.Bomb:
                        Bomb();
                        break;
                    case BrushType.Voiting:
                        // Voting needs the one-shot canVote and a plane whose VoitPlane id differs
                        // from this view's owner. Casting the vote spends canVote and hides
                        // moneta.
                        if(canVote && hitInfo.collider.gameObject.GetComponent<VoitPlane>().id != pview.ownerId)
                        {
                            hitInfo.collider.gameObject.GetComponent<VoitPlane>().Vote();
                            canVote = false;
                            moneta.SetActive(false);
                        }
                        break;
                }
            }
        }
        time += Time.deltaTime;
        // The canvas is not broadcast while voting. Otherwise it is sent every 4 to 12 seconds,
        // because the integer Random.Range(1, 10) returns 1 to 9 and 3 is added to it.
        if(Type != BrushType.Voiting)
        {
            if (nextTimeUpdate < time)
            {
                nextTimeUpdate = time + 3 + UnityEngine.Random.Range(1, 10);
                Pics = textureNew.EncodeToPNG();
                // Sends the PNG together with this player's currentPosition, which receivers use
                // as the index of the plane that shows it.
                pview.RPC("syncPics", PhotonTargets.Others, p.currentPosition, Pics);
            }
        }
        if (CF2Input.GetMouseButton(0))
        {
            // On the first frame of a press, the code stores the press time and pixel; First_Pos
            // also serves as the anchor for Box, Circle and Line.
            if (!first)
            {
                pressTime = gameTimer;
                First_Pos = new Vector2(ImageX, ImageY);
                first = true;
            }
            // A stroke starts once the button has been held longer than tSens with the cursor
            // still on the starting pixel; between whole pixel positions, a squared distance under
            // 0.2 means zero. After it starts, isDraw stays set while the button is held, so later
            // movement keeps drawing.
            if (gameTimer > pressTime + tSens && (Vector2.SqrMagnitude(First_Pos - new Vector2(ImageX, ImageY)) < 0.2))
            {
                    isDraw = true;
                    anim_hand.SetBool("Draw", true);
                    animBody.SetBool("paint", true);
            }
        }
      
        else
        {
            if (isDraw)
            {
                // Releasing after a stroke clears Points, so the last shape preview is kept, and
                // records a history snapshot. A tap that never started a stroke saves nothing.
                if (CF2Input.GetMouseButtonUp(0))
                {
                    Points.Clear();
                    SaveImage();
                }
            }

            first = false;
            isDraw = false;
            anim_hand.SetBool("Draw", false);
            animBody.SetBool("paint", false);
        }

        if (Timer_One > 0)
        {
            Timer_One -= Time.deltaTime;
        }
    }
    #endregion

    #region Other Funcs


    /// <summary>
    /// Makes plane i hittable by the drawing raycast and puts this canvas on it; only the owner
    /// does this.
    /// </summary>
    public void EnablePlane(int i)
    {
        if (!pview.isMine)
            return;

        LevelManager.instance.Planes[i].GetComponent<MeshCollider>().enabled = true;
        if (LevelManager.instance.PlanesTexture[i].material.mainTexture != textureNew)
            LevelManager.instance.PlanesTexture[i].material.mainTexture = textureNew;
    }

    [PunRPC]
    private void syncPics(int pos, Byte[] receivedByte)
    {
        // Drops negative plane indices and any data whose PNG header does not fit the canvas,
        // before anything is loaded.
        if (pos < 0 || !PngFitsCanvas(receivedByte))
            return;

        Renderer planeRenderer = LevelManager.instance.Planes[pos].GetComponent<Renderer>();
        // Reuses the current canvas texture if there is one. LoadImage resizes it to the PNG's
        // size, and the result becomes both this client's textureNew and the plane's texture.
        Texture2D pic = textureNew != null ? textureNew : new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false);
        pic.filterMode = FilterMode.Point;
        pic.LoadImage(receivedByte);
        textureNew = pic;
        planeRenderer.material.mainTexture = pic;
    }

    /// <summary>
    /// Reads the PNG header without decoding the image. Bytes 12 to 15 must name the IHDR chunk,
    /// and bytes 16 to 19 and 20 to 23 hold width and height big-endian, so 00 00 02 00 gives 512.
    /// Null data or data shorter than 24 bytes is rejected, and only sizes from 1 up to sizeX by
    /// sizeY pass.
    /// </summary>
    private bool PngFitsCanvas(byte[] data)
    {
        if (data == null || data.Length < 24)
            return false;
        if (data[12] != 0x49 || data[13] != 0x48 || data[14] != 0x44 || data[15] != 0x52)
            return false;
        long w = ((long)data[16] << 24) | ((long)data[17] << 16) | ((long)data[18] << 8) | data[19];
        long h = ((long)data[20] << 24) | ((long)data[21] << 16) | ((long)data[22] << 8) | data[23];
        return w > 0 && h > 0 && w <= sizeX && h <= sizeY;
    }

    /// <summary>
    /// Stores a reversed copy of the canvas pixels. Undo and Redo reverse them again when
    /// restoring, so the two reversals cancel.
    /// </summary>
    void SaveImage()
    {
        Color32[] colors = textureNew.GetPixels32();

        Array.Reverse(colors);

        Texture2D tex = new Texture2D(sizeX, sizeY);
        tex.SetPixels32(colors);
        tex.Apply();

        // If the canvas shows an undone state, the history_id newest snapshots are dropped first.
        // For example, with 5 snapshots and history_id 2, indices 3 and 4 are removed, and the new
        // snapshot is then added as the fourth.
        if (history_id > 0)
        {
            for (int i = history_id; i > 0; i--)
            {
                Destroy(savedTextures[savedTextures.Count - i]);
                savedTextures.RemoveAt(savedTextures.Count - i);
            }
            savedTextures.Add(tex);
        }
        else
        {
            savedTextures.Add(tex);
        }

        // Keeps the history at no more than 20 entries by discarding the oldest snapshot.
        if (savedTextures.Count > 20)
        {
            Destroy(savedTextures[0]);
            savedTextures.RemoveAt(0);
        }

        history_id = 0;
    }

    /// <summary>
    /// Steps one snapshot back and shows index Count - 1 - history_id. With 3 snapshots, history_id
    /// can rise to 2, which reaches index 0. Points is left untouched.
    /// </summary>
    public void Undo()
    {
        if (savedTextures.Count > history_id + 1)
        {
            history_id++;
            Color32[] newC = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();

            Array.Reverse(newC);

            textureNew.SetPixels32(newC);
            textureNew.Apply();
            AudioManager.instance.PlaySound2D(fxUndoRedo);
        }
    }

    /// <summary>
    /// Moves one snapshot toward the newest; at history_id 0 the canvas already shows the newest
    /// snapshot and nothing happens.
    /// </summary>
    public void Redo()
    {
        if (history_id > 0)
        {
            if (savedTextures.Count > 1)
            {
                history_id--;
                Color32[] newC = savedTextures[savedTextures.Count - 1 - history_id].GetPixels32();
                Array.Reverse(newC);
                textureNew.SetPixels32(newC);
                textureNew.Apply();
                AudioManager.instance.PlaySound2D(fxUndoRedo);
            }
        }
    }

    /// <summary>
    /// Plays the current hand's End animation, then after one second swaps the active tool object
    /// and takes the new tool's Animator. The BrushType in Type is not changed here.
    /// </summary>
    public void SetTool(int i)
    {
        anim_hand.SetBool("End", true);
        StartCoroutine(Set_Tool(i));
    }

    IEnumerator Set_Tool(int i)
    {
        yield return new WaitForSeconds(1);
        Tool_Objects[Tool].SetActive(false);
        Tool_Objects[i].SetActive(true);
        Tool = i;
        anim_hand = Tool_Objects[i].GetComponent<Animator>();
    }

    public void SetToolSize(int i)
    {
        Tool_Size = i;
    }

    /// <summary>
    /// Whites every pixel, destroys all snapshots and saves the blank canvas as the only history
    /// entry, so Undo cannot go back past a bomb.
    /// </summary>
    public void Bomb()
    {
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                textureNew.SetPixel(x, y, Color.white);
            }
        }

        history_id = 0;
        textureNew.Apply();
        foreach (Texture2D old in savedTextures)
            Destroy(old);
        savedTextures.Clear();
        SaveImage();

        if (Type != BrushType.Voiting)
           AudioManager.instance.PlaySound2D(fxBomb);
    }

    /// <summary>
    /// Samples 100 points from First_Pos toward Last_Pos at t = 0, 0.01 up to 0.99. Thickness comes
    /// from shifting each point diagonally by j on both axes.
    /// </summary>
    void Draw_Line()
    {
        for (int i = 0; i < 100; i++)
        {
            Vector2 lpos = Vector2.Lerp(First_Pos, Last_Pos, 0.01f * i);

            for (int j = 0; j < Tool_Size; j++)
            {

                // Consecutive samples often land on the same pixel, so a pixel is logged only when
                // it differs from the last recorded one; this keeps Points from filling with
                // repeats.
                if (Points.Count > 0)
                {
                    if (Points[Points.Count - 1].pos_x != (int)lpos.x + j || Points[Points.Count - 1].pos_y != (int)lpos.y + j)
                    {
                        Add_Point((int)lpos.x + j, (int)lpos.y + j, textureNew.GetPixel((int)lpos.x + j, (int)lpos.y + j));
                    }
                }
                else
                {
                    Add_Point((int)lpos.x + j, (int)lpos.y + j, textureNew.GetPixel((int)lpos.x + j, (int)lpos.y + j));
                }

                textureNew.SetPixel((int)lpos.x + j, (int)lpos.y + j, color);
            }
        }
    }

    void Draw_Circle()
    {
        // The radius is the smaller of the half-width and half-height, each cast to int and then
        // halved with integer division. For example, from (10,10) to (30,50) gives 20/2 = 10 and
        // 40/2 = 20, so the ring has radius 10 around (20,30).
        int sizeC1 = (int)Vector2.Distance(First_Pos, new Vector2(Last_Pos.x, First_Pos.y)) / 2;
        int sizeC2 = (int)Vector2.Distance(First_Pos, new Vector2(First_Pos.x, Last_Pos.y)) / 2;
        Vector2 middlePoint = Vector2.Lerp(First_Pos, Last_Pos, 0.5f);

        // Scans every canvas pixel and paints those whose truncated distance to the centre equals
        // the radius. The result is a ring one distance unit wide, whatever Tool_Size is.
        if (sizeC1 > sizeC2)
        {
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    if ((int)Vector2.Distance(new Vector2(x, y), middlePoint) == sizeC2)
                    {
                        Add_Point(x, y, textureNew.GetPixel(x, y));
                        textureNew.SetPixel(x, y, color);
                    }
                }
            }
        }
        else
        {
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    if ((int)Vector2.Distance(new Vector2(x, y), middlePoint) == sizeC1)
                    {
                        Add_Point(x, y, textureNew.GetPixel(x, y));
                        textureNew.SetPixel(x, y, color);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Branches on the drag direction and draws edges at x = First_Pos.x and Last_Pos.x and at y =
    /// First_Pos.y and Last_Pos.y, each thickened by Tool_Size pixels. If either axis did not
    /// change, no branch runs and only the final pixel at Last_Pos is painted.
    /// </summary>
    void Draw_Box()
    {
        if (First_Pos.x < Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < Last_Pos.y - First_Pos.y; i++)
                    {
                        Add_Point((int)First_Pos.x - justColNumber, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y + i, color);
                        Add_Point((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i, textureNew.GetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i, color);
                    }
                }
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < Last_Pos.x - First_Pos.x; i++)
                    {
                        Add_Point((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber, textureNew.GetPixel((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber));
                        textureNew.SetPixel((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber, color);
                        Add_Point((int)First_Pos.x + i, (int)First_Pos.y + justColNumber, textureNew.GetPixel((int)First_Pos.x + i, (int)First_Pos.y + justColNumber));
                        textureNew.SetPixel((int)First_Pos.x + i, (int)First_Pos.y + justColNumber, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < First_Pos.y - Last_Pos.y; i++)
                    {
                        Add_Point((int)First_Pos.x - justColNumber, (int)First_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y - i, color);
                        Add_Point((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i, textureNew.GetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i));
                        textureNew.SetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i, color);
                    }
                }
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < Last_Pos.x - First_Pos.x; i++)
                    {
                        Add_Point((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber, textureNew.GetPixel((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber));
                        textureNew.SetPixel((int)First_Pos.x + i, (int)Last_Pos.y - justColNumber, color);
                        Add_Point((int)First_Pos.x + i, (int)First_Pos.y + justColNumber, textureNew.GetPixel((int)First_Pos.x + i, (int)First_Pos.y + justColNumber));
                        textureNew.SetPixel((int)First_Pos.x + i, (int)First_Pos.y + justColNumber, color);
                    }
                }
            }
        }

        if (First_Pos.x > Last_Pos.x)
        {
            if (First_Pos.y < Last_Pos.y)
            {
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < Last_Pos.y - First_Pos.y; i++)
                    {
                        Add_Point((int)First_Pos.x - justColNumber, (int)First_Pos.y + i, textureNew.GetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y + i, color);
                        Add_Point((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i, textureNew.GetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i));
                        textureNew.SetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y + i, color);
                    }
                }
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < First_Pos.x - Last_Pos.x; i++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber, textureNew.GetPixel((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber, color);
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + justColNumber, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + justColNumber));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + justColNumber, color);
                    }
                }
            }

            if (First_Pos.y > Last_Pos.y)
            {
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < First_Pos.y - Last_Pos.y; i++)
                    {
                        Add_Point((int)First_Pos.x - justColNumber, (int)First_Pos.y - i, textureNew.GetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y - i));
                        textureNew.SetPixel((int)First_Pos.x - justColNumber, (int)First_Pos.y - i, color);
                        Add_Point((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i, textureNew.GetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i));
                        textureNew.SetPixel((int)Last_Pos.x + justColNumber, (int)First_Pos.y - i, color);
                    }
                }
                for (int justColNumber = 0; justColNumber < Tool_Size; justColNumber++)
                {
                    for (int i = 0; i < First_Pos.x - Last_Pos.x; i++)
                    {
                        Add_Point((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber, textureNew.GetPixel((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)Last_Pos.y - justColNumber, color);
                        Add_Point((int)First_Pos.x - i, (int)First_Pos.y + justColNumber, textureNew.GetPixel((int)First_Pos.x - i, (int)First_Pos.y + justColNumber));
                        textureNew.SetPixel((int)First_Pos.x - i, (int)First_Pos.y + justColNumber, color);
                    }
                }
            }
        }

        // Each edge loop stops one pixel short of Last_Pos, so no loop reaches the corner there,
        // and it is painted here.
        Add_Point((int)Last_Pos.x, (int)Last_Pos.y, textureNew.GetPixel((int)Last_Pos.x, (int)Last_Pos.y));
        textureNew.SetPixel((int)Last_Pos.x, (int)Last_Pos.y, color);
    }
    #endregion
}
