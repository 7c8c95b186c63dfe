// Stand-in for the game host (not the game itself): the client side's API and its rendering, as the
// Seamarks mod and the console host call them. Nothing reaches a screen: every draw is recorded with
// the uniforms set at that moment, so that the host can print it.
namespace Vintagestory.API.Client;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

public interface ICoreClientAPI : ICoreAPI
{
    new NetworkApi<IClientNetworkChannel> Network { get; }
    new ClientMain World { get; }
    ClientEventApi Event { get; }
    RenderApi Render { get; }
    ShaderApi Shader { get; }
    InputApi Input { get; }
    ChatCommandApi ChatCommands { get; }
    long ElapsedMilliseconds { get; }
}

public class ClientApi : CoreApi, ICoreClientAPI
{
    public ClientApi(ClientMain world, string assetsFolder, string dataFolder, Action<string> log)
        : base(new NetworkApi<IClientNetworkChannel>("client", log), world, dataFolder)
    {
        this.Render = new RenderApi(world);
        this.Shader = new ShaderApi(this.Render, assetsFolder);
    }

    public new NetworkApi<IClientNetworkChannel> Network => (NetworkApi<IClientNetworkChannel>)base.Network;
    public new ClientMain World => (ClientMain)base.World;
    public ClientEventApi Event { get; } = new();
    public RenderApi Render { get; }
    public ShaderApi Shader { get; }
    public InputApi Input { get; } = new();
    public ChatCommandApi ChatCommands { get; } = new();
    public long ElapsedMilliseconds => this.Event.Now;
}

public class ClientEventApi : EventApi
{
    public List<IRenderer> Renderers { get; } = new();

    public event Func<bool>? ReloadShader;
    public event Action? LevelFinalize;

    /// <summary>
    /// The stage and RenderOrder are ignored: the host calls every renderer in registration order
    /// for whatever stage it passes. The game calls a renderer only at its registered stage,
    /// ordered by RenderOrder.
    /// </summary>
    public void RegisterRenderer(IRenderer renderer, EnumRenderStage stage) => this.Renderers.Add(renderer);

    public void UnregisterRenderer(IRenderer renderer, EnumRenderStage stage) => this.Renderers.Remove(renderer);

    /// <summary>Reloads every shader; false where any fails to compile.</summary>
    public bool TriggerReloadShader() =>
        this.ReloadShader?.GetInvocationList().Cast<Func<bool>>().Aggregate(true, (ok, reload) => reload() && ok) ?? true;

    public void TriggerLevelFinalize() => this.LevelFinalize?.Invoke();
}

public class InputApi
{
    public float MousePitch;
    public float MouseYaw;
}

public enum EnumRenderStage
{
    AfterOIT,
}

public interface IRenderer : IDisposable
{
    double RenderOrder { get; }
    int RenderRange { get; }
    void OnRenderFrame(float deltaTime, EnumRenderStage stage);
}

public enum EnumShaderType
{
    VertexShader,
    FragmentShader,
}

public class Shader
{
    public required EnumShaderType Type;
    public string? Code;
}

public interface IShaderProgram
{
    string AssetDomain { get; set; }
    Shader VertexShader { get; set; }
    Shader FragmentShader { get; set; }
    bool Compile();
    void Use();
    void Stop();
    void Uniform(string uniformName, float value);
    void Uniform(string uniformName, Vec3f value);
    void UniformMatrix(string uniformName, float[] matrix);
}

public class ShaderProgram(RenderApi render) : IShaderProgram
{
    public string Name = "";
    public string AssetDomain { get; set; } = "game";
    public Shader VertexShader { get; set; } = null!;
    public Shader FragmentShader { get; set; } = null!;
    public Dictionary<string, object> Uniforms { get; } = new();

    /// <summary>Fails where a shader's file was missing.</summary>
    public bool Compile() => this.VertexShader?.Code != null && this.FragmentShader?.Code != null;

    public void Use() => render.CurrentProgram = this;

    public void Stop() => render.CurrentProgram = null;

    public void Uniform(string uniformName, float value) => this.Uniforms[uniformName] = value;

    public void Uniform(string uniformName, Vec3f value) => this.Uniforms[uniformName] = value;

    public void UniformMatrix(string uniformName, float[] matrix) => this.Uniforms[uniformName] = matrix;
}

public class ShaderApi(RenderApi render, string assetsFolder)
{
    public ShaderProgram NewShaderProgram() => new(render);

    public Shader NewShader(EnumShaderType shaderType) => new() { Type = shaderType };

    /// <summary>Loads assets/domain/shaders/name.vsh and .fsh into the program's shaders.</summary>
    public void RegisterFileShaderProgram(string name, IShaderProgram program)
    {
        ((ShaderProgram)program).Name = name;
        string Read(string ending)
        {
            var path = Path.Combine(assetsFolder, program.AssetDomain, "shaders", name + ending);
            return File.Exists(path) ? File.ReadAllText(path) : null!;
        }
        program.VertexShader.Code = Read(".vsh");
        program.FragmentShader.Code = Read(".fsh");
    }
}

public class MeshData
{
    public required float[] xyz;
    public required int[] Indices;
}

public class MeshRef : IDisposable
{
    public void Dispose() { }
}

/// <summary>A recorded draw: the program used and its uniforms at that moment.</summary>
public record Draw(string Program, Dictionary<string, object> Uniforms);

public class RenderApi(ClientMain world)
{
    public ShaderProgram? CurrentProgram { get; set; }
    public List<Draw> Draws { get; } = new();

    /// <summary>Perspective projection (70 degree field of view, 16:9) out to the camera's far plane.</summary>
    public float[] CurrentProjectionMatrix { get; private set; } = Perspective(1000f);

    /// <summary>The view's rotation, with the camera at the origin.</summary>
    public float[] CameraMatrixOriginf { get; } = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1];

    /// <summary>
    /// The mesh data is ignored and nothing is uploaded, unlike the game, which sends it to the
    /// GPU.
    /// </summary>
    public MeshRef UploadMesh(MeshData data) => new();

    public void Reset3DProjection() => this.CurrentProjectionMatrix = Perspective(world.MainCamera.ZFar);

    public void RenderMesh(MeshRef meshRef)
    {
        if (this.CurrentProgram is { } program) this.Draws.Add(new Draw(program.Name, new(program.Uniforms)));
    }

    private static float[] Perspective(float zFar)
    {
        const float zNear = 0.1f;
        float f = 1f / MathF.Tan(35f * MathF.PI / 180f);
        return [f / (16f / 9f), 0, 0, 0, 0, f, 0, 0, 0, 0, (zFar + zNear) / (zNear - zFar), -1, 0, 0, 2 * zFar * zNear / (zNear - zFar), 0];
    }
}
