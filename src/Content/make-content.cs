#:project ../MatchSolitaire.csproj
// Makes the game's content again: placeholder art and sound (blank white images, short silence), the MSDF font
// effect, the base font's glyph data and the data files. The names, kinds and sizes come from the game's own code,
// read from src/. Run from the repository's root: dotnet run src/Content/make-content.cs
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using RegexMatch = System.Text.RegularExpressions.Match;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.Serialization.PortableBinary;

var content = Path.GetDirectoryName(Here());
var source = string.Join("\n", Directory.GetFiles(Path.GetDirectoryName(content), "*.cs", SearchOption.AllDirectories)
    .Where(f => !f.StartsWith(content)).Select(File.ReadAllText));

#region Textures

// Root textures are scaled to the window; sprite sheets cut rectangles that the code fixes.
var textureSizes = new Dictionary<string, (int, int)>
{
    ["win_spritesheet"] = (512, 584), ["tiles_spritesheet"] = (1980, 1700), ["journey_tiles"] = (1980, 1360),
    ["store_tiles"] = (1980, 1530), ["deck_thin"] = (1140, 700), ["deck_round"] = (1140, 700),
};
foreach (RegexMatch m in Regex.Matches(source, @"AddTexture\(""Textures/(\w+)"""))
{
    var name = m.Groups[1].Value;
    var (w, h) = textureSizes.TryGetValue(name, out var size) ? size : (256, 256);
    WritePng($"Textures/{name}.png", w, h);
}

// Sprite sheets: every frame the code asks for, on a blank sheet.
WriteSpriteSheet("spritesheet", Regex.Matches(source, @"\bSpriteSheet\.Create(?:Sprite|Scale9Texture|Scale9TextureDrawInfo)\(""(\w+)""")
    .Select(m => m.Groups[1].Value), 256, 256, 0, 0);
// Collectibles are drawn anchored at (160, 408) on a 320-wide canvas.
WriteSpriteSheet("collectibles_spritesheet", Regex.Matches(source, @"CollectiblesSpriteSheet\.CreateSprite\(""(\w+)""")
    .Select(m => m.Groups[1].Value), 320, 480, 0, 0);

void WriteSpriteSheet(string name, IEnumerable<string> frames, int w, int h, int offsetX, int offsetY)
{
    var names = frames.Distinct().ToList();
    var columns = (int)Math.Ceiling(Math.Sqrt(names.Count));
    var lines = names.Select((frame, i) => $"{frame},{i % columns * w},{i / columns * h},{w},{h},{offsetX},{offsetY},{w},{h}");
    WriteText($"Textures/{name}.txt", string.Join("\n", lines) + "\n");
    WritePng($"Textures/{name}.png", columns * w, (names.Count + columns - 1) / columns * h);
}

#endregion

#region Animations and backgrounds

// Each animation sheet holds one 320x480 frame; an animation that loops from frame N gets enough frames to reach it.
var loopFrames = new Dictionary<string, int>();
foreach (RegexMatch m in Regex.Matches(source, @"new SpriteSheetAnimation\(new string\[\]\s*\{([^}]*)\},\s*\d+,\s*(\d+)\)"))
{
    var ids = Regex.Matches(m.Groups[1].Value, @"""([^""]+)""").Select(i => i.Groups[1].Value).ToList();
    ids.ForEach(id => loopFrames[id] = (int.Parse(m.Groups[2].Value) + ids.Count) / ids.Count);
}
foreach (var id in Regex.Matches(source, @"""(Animations/\w+)""").Select(m => m.Groups[1].Value).Distinct())
{
    var frames = loopFrames.TryGetValue(id, out var count) ? count : 1;
    WriteText(id + ".txt", string.Concat(Enumerable.Repeat("0,0,320,480,0,0\n", frames)));
    WritePng(id + ".png", 320, 480);
}
foreach (var id in Regex.Matches(source, @"""(Backgrounds/\w+)\.png""").Select(m => m.Groups[1].Value).Distinct())
{
    WritePng(id + ".png", 64, 64);
}

#endregion

#region Sounds

// Looped sounds last until their loop's end, so that the loop markers fall inside them.
var loopEnds = new Dictionary<string, double>();
foreach (RegexMatch m in Regex.Matches(source, @"AddSoundEffect\(""([^""]+)"",\s*(?:AudioMarker\.Create\(\d+,\s*\d+\)|new AudioMarker \{[^}]*\}),\s*(?:AudioMarker\.Create\((\d+),\s*(\d+)\)|new AudioMarker \{ Sample = ([^,]+), SampleRate = (\d+)\s*\})"))
{
    var sample = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[4].Value;
    var rate = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[5].Value;
    // A sample may be written as a product, e.g. 4410 * 114.
    loopEnds[m.Groups[1].Value] = Regex.Matches(sample, @"\d+").Aggregate(1.0, (product, n) => product * double.Parse(n.Value)) / double.Parse(rate);
}
foreach (var id in Regex.Matches(source, @"(?:AddSoundEffect\(|VoiceOverKey\.\w+,\s*)""(Audio/[\w/]+)""").Select(m => m.Groups[1].Value).Distinct())
{
    WriteSilence(id, loopEnds.TryGetValue(id, out var seconds) ? seconds + 0.1 : 0.1);
}

void WriteSilence(string id, double seconds)
{
    const int SampleRate = 8000;
    var data = new byte[(int)(seconds * SampleRate) * 2];
    WriteXnb(id, "Microsoft.Xna.Framework.Content.SoundEffectReader", w =>
    {
        // WAVEFORMATEX: 16-bit mono PCM.
        w.Write(18); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2);
        w.Write((short)2); w.Write((short)16); w.Write((short)0);
        w.Write(data.Length); w.Write(data);
        w.Write(0); w.Write(data.Length / 2); w.Write((int)(seconds * 1000));
    });
}

#endregion

#region Font

// Fonts/basefont: a blank atlas and one glyph line for every character that the game's code and translations use.
var texts = source + string.Concat(Directory.GetFiles(Path.Combine(content, "Localization")).Select(File.ReadAllText));
var characters = texts.Where(c => c > ' ' && !char.IsControl(c) && !char.IsSurrogate(c)).Append('?').Distinct().OrderBy(c => c);
WriteText("Fonts/basefont.txt", "40,4\n32,0,0,0,0,0,0,10\n" + string.Concat(characters.Select(c => $"{(int)c},0,0,20,28,1,6,22\n")));
WritePng("Fonts/basefont.png", 32, 32);

#endregion

#region Effect

// Effects/msdf: a pixel shader for SpriteBatch (its vertex shader stays SpriteEffect's) that draws a multi-channel
// signed distance field glyph, in the MGFX form (version 10, OpenGL profile) that MonoGame's Effect reads.
const string MsdfShader = """
    #ifdef GL_ES
    precision mediump float;
    precision mediump int;
    #endif
    uniform vec4 ps_uniforms_vec4[3];
    uniform sampler2D ps_s0;
    varying vec4 vFrontColor;
    varying vec4 vTexCoord0;
    void main()
    {
        vec3 s = texture2D(ps_s0, vTexCoord0.xy).rgb;
        float distance = max(min(s.r, s.g), min(max(s.r, s.g), s.b)) - 0.5 + ps_uniforms_vec4[2].x;
        vec2 unitRange = vec2(ps_uniforms_vec4[0].x) / ps_uniforms_vec4[1].xy;
        float screenPxRange = max(0.5 * dot(unitRange, vec2(1.0) / fwidth(vTexCoord0.xy)), 1.0);
        gl_FragColor = vFrontColor * clamp(distance * screenPxRange + 0.5, 0.0, 1.0);
    }
    """;
WriteXnb("Effects/msdf", "Microsoft.Xna.Framework.Content.EffectReader", w =>
{
    var effect = new MemoryStream();
    using (var e = new BinaryWriter(effect))
    {
        e.Write("MGFX"u8); e.Write((byte)10); e.Write((byte)0); e.Write(0x4644534D);
        // One constant buffer: PxRange, TextureSize and Thickness, a vec4 each.
        e.Write(1); e.Write("ps_uniforms_vec4"); e.Write((short)48); e.Write(3);
        for (int i = 0; i < 3; i++)
        {
            e.Write(i); e.Write((ushort)(i * 16));
        }
        // One pixel shader with sampler ps_s0 bound to parameter 3 (Texture), using constant buffer 0.
        var glsl = Encoding.ASCII.GetBytes(MsdfShader);
        e.Write(1); e.Write(false); e.Write(glsl.Length); e.Write(glsl);
        e.Write((byte)1); e.Write((byte)0); e.Write((byte)0); e.Write((byte)0); e.Write(false); e.Write("ps_s0"); e.Write((byte)3);
        e.Write((byte)1); e.Write((byte)0); e.Write((byte)0);
        // Parameters: class, type, name, semantic, annotations, rows, columns, elements, members, values.
        e.Write(4);
        foreach (var (name, parameterClass, columns) in new[] { ("PxRange", 0, 1), ("TextureSize", 1, 2), ("Thickness", 0, 1) })
        {
            e.Write((byte)parameterClass); e.Write((byte)3); e.Write(name); e.Write(""); e.Write(0);
            e.Write((byte)1); e.Write((byte)columns); e.Write(0); e.Write(0);
            for (int i = 0; i < columns; i++)
            {
                e.Write(0f);
            }
        }
        e.Write((byte)3); e.Write((byte)7); e.Write("Texture"); e.Write(""); e.Write(0); e.Write((byte)0); e.Write((byte)0); e.Write(0); e.Write(0);
        // One technique with one pass: no vertex shader, pixel shader 0, no render states.
        e.Write(1); e.Write("Msdf"); e.Write(0); e.Write(1); e.Write("P0"); e.Write(0); e.Write(-1); e.Write(0);
        e.Write(false); e.Write(false); e.Write(false);
        e.Write("MGFX"u8);
    }
    var code = effect.ToArray();
    w.Write(code.Length); w.Write(code);
});

#endregion

#region Data

// Data/unsolvable.pbon: no seed lists, so every seed counts as unknown and none is refused.
using (var stream = CreateFile("Data/unsolvable.pbon"))
{
    new SeedValidator(new Dictionary<CardGameParameters, SeedList>()).WriteTo(new PortableBinaryObjectWriter(stream));
}

// Data/journey_N.pbon: 1000 levels a file, for every level of the journey; level N is dealt from seed N with the
// default parameters and carries the solution that the game's solver finds for it, for the journey's hints.
var sections = Regex.Match(source, @"void InitializeSections\(\)(.*?)\n        }", RegexOptions.Singleline).Groups[1].Value;
var levelCount = Regex.Matches(sections, @"AddJourney(?:Games|Subsection)\((\w+)").Sum(m => int.TryParse(m.Groups[1].Value, out var count)
    ? count : int.Parse(Regex.Match(source, $@"const int {m.Groups[1].Value} = (\d+);").Groups[1].Value));
var parameters = CardGameParameters.Create(CardGameParameters.DefaultMatchType, CardGameParameters.DefaultSuitType, CardGameParameters.DefaultDeckType);
for (int file = 0; file * 1000 < levelCount; file++)
{
    var levels = Enumerable.Range(file * 1000 + 1, Math.Min(1000, levelCount - file * 1000)).AsParallel().AsOrdered().Select(seed =>
    {
        var game = CardGame.Create(parameters);
        game.Generate(seed, null);
        var solver = new GameSolver();
        solver.SetSolverParameters(parameters);
        return new JourneyLevelInfo(parameters, seed, solver.Solve(game) ? SolutionEncoding.Default.ToBytes(game) : null);
    }).ToList();
    using var stream = CreateFile($"Data/journey_{file + 1}.pbon");
    new JourneyReaderWriter().WriteTo(stream, levels);
}

#endregion

#region Files

Stream CreateFile(string id)
{
    var path = Path.Combine(content, id);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    return File.Create(path);
}

void WriteText(string id, string text)
{
    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(content, id)));
    File.WriteAllText(Path.Combine(content, id), text);
}

void WriteXnb(string id, string reader, Action<BinaryWriter> writeObject)
{
    var body = new MemoryStream();
    using (var w = new BinaryWriter(body, Encoding.UTF8, true))
    {
        w.Write7BitEncodedInt(1); w.Write(reader); w.Write(0);
        w.Write7BitEncodedInt(0); w.Write7BitEncodedInt(1);
        writeObject(w);
    }
    var path = Path.Combine(content, id + ".xnb");
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using var file = new BinaryWriter(File.Create(path));
    file.Write("XNBd"u8); file.Write((byte)5); file.Write((byte)0); file.Write((int)body.Length + 10);
    file.Write(body.ToArray());
}

void WritePng(string id, int width, int height)
{
    var raw = new MemoryStream();
    using (var z = new ZLibStream(raw, CompressionLevel.SmallestSize, true))
    {
        var row = new byte[1 + width * 3];
        Array.Fill(row, (byte)255, 1, width * 3);
        for (int y = 0; y < height; y++)
        {
            z.Write(row);
        }
    }
    var path = Path.Combine(content, id);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using var file = File.Create(path);
    file.Write([137, 80, 78, 71, 13, 10, 26, 10]);
    WriteChunk(file, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 2, 0, 0, 0]);
    WriteChunk(file, "IDAT", raw.ToArray());
    WriteChunk(file, "IEND", []);
}

static void WriteChunk(Stream file, string type, byte[] data)
{
    byte[] typeAndData = [.. Encoding.ASCII.GetBytes(type), .. data];
    file.Write(BigEndian(data.Length));
    file.Write(typeAndData);
    uint crc = 0xFFFFFFFF;
    foreach (var b in typeAndData)
    {
        crc ^= b;
        for (int k = 0; k < 8; k++)
        {
            crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
    }
    file.Write(BigEndian((int)~crc));
}

static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

static string Here([CallerFilePath] string path = "") => path;

#endregion
