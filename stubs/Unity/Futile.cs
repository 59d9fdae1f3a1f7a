// Stand-in for Futile, the game's 2D renderer: nodes in ordered containers, sprites, triangle meshes
// and the atlas manager. Nothing is rendered; what would be drawn is kept to be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using UnityEngine;

public class FAtlasElement
{
    public string name;
    public Vector2 uvTopLeft = new(0, 1), uvTopRight = new(1, 1), uvBottomRight = new(1, 0), uvBottomLeft = new(0, 0);
}

public class FAtlas
{
    public string name;
    public List<FAtlasElement> elements = new();
}

public class FAtlasManager
{
    /// <summary>Folders searched for atlas files (the host adds the mod folders).</summary>
    public List<string> searchPaths = new();
    private readonly Dictionary<string, FAtlasElement> elements = new();

    public FAtlasManager()
    {
        // The game's own atlas, with the elements that the stand-in's objects draw.
        Add(new FAtlas { name = "game" }, "Futile_White", "pixel", "BodyA", "HipsA", "HeadA0", "LegsA0", "PlayerArm0", "OnTopOfTerrainHand", "FaceA0", "SmallSpear", "Pebble1");
    }

    private FAtlas Add(FAtlas atlas, params string[] names)
    {
        foreach (var n in names)
            atlas.elements.Add(elements[n] = new FAtlasElement { name = n });
        return atlas;
    }

    private string Resolve(string file)
    {
        foreach (var dir in searchPaths)
            if (File.Exists(Path.Combine(dir, file))) return Path.Combine(dir, file);
        throw new FileNotFoundException("No atlas file " + file);
    }

    /// <summary>Reads path.txt, the JSON that TexturePacker writes, whose "frames" keys name the elements of the atlas path.png.</summary>
    public FAtlas LoadAtlas(string path)
    {
        // Only the element names are read from the JSON. The frame rectangles that Futile uses to
        // set each element's UVs are skipped, so every element keeps the whole-texture UVs that
        // FAtlasElement starts with.
        var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Resolve(path + ".txt")));
        var names = new List<string>();
        foreach (var key in ((Dictionary<string, object>)json["frames"]).Keys)
            names.Add(Path.ChangeExtension(key, null)); // "x.png" names the element x
        // This only checks that the image file exists. Unlike Futile, no texture is loaded, here
        // or in LoadImage.
        Resolve(path + ".png");
        return Add(new FAtlas { name = path }, names.ToArray());
    }

    /// <summary>A one-element atlas named by its path, from path.png.</summary>
    public FAtlas LoadImage(string path)
    {
        Resolve(path + ".png");
        return Add(new FAtlas { name = path }, path);
    }

    public FAtlasElement GetElementWithName(string name) =>
        elements.TryGetValue(name, out var e) ? e : throw new FutileException("Couldn't find element named '" + name + "'");
}

public class FutileException : Exception { public FutileException(string m) : base(m) { } }

public static class Futile
{
    public static FAtlasManager atlasManager = new();
}

public class FNode
{
    public float x, y, scale = 1f;
    public bool isVisible = true;
    public FContainer container;
    public void SetPosition(Vector2 p) { x = p.x; y = p.y; }
    public void SetPosition(float x, float y) { this.x = x; this.y = y; }
    public Vector2 GetPosition() => new(x, y);
    public void RemoveFromContainer() => container?.RemoveChild(this);

    public void MoveInFrontOfOtherNode(FNode other) => Move(other, 1);
    public void MoveBehindOtherNode(FNode other) => Move(other, 0);
    private void Move(FNode other, int after)
    {
        if (other == this || container == null || other.container != container) return;
        container.children.Remove(this);
        container.children.Insert(container.children.IndexOf(other) + after, this);
    }
}

public class FContainer : FNode
{
    public List<FNode> children = new();
    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }
    public void RemoveChild(FNode node)
    {
        children.Remove(node);
        node.container = null;
    }
}

public class FSprite : FNode
{
    public FAtlasElement element;
    public Color color = Color.white;
    public FSprite(string elementName, bool quadType = true) { element = Futile.atlasManager.GetElementWithName(elementName); }
    protected FSprite() { }
}

public class TriangleMesh : FSprite
{
    public struct Triangle
    {
        public int a, b, c;
        public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
    }

    public Triangle[] triangles;
    public Vector2[] vertices;
    public Vector2[] UVvertices;

    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor, bool atlasedImage = false) : base(elementName)
    {
        this.triangles = triangles;
        int count = 0;
        foreach (var t in triangles) count = Math.Max(count, Math.Max(t.a, Math.Max(t.b, t.c)) + 1);
        vertices = new Vector2[count];
        UVvertices = new Vector2[count];
    }

    public void MoveVertice(int index, Vector2 pos) => vertices[index] = pos;
}
