/*
 * Pairs a typed result with a raw JSON element; the value factory runs once, on the first read of
 * Value.
 */
namespace Greyhound.Mcp.GreyhoundLib;

public sealed record RpcResponse<T>
{
    private readonly Lazy<T> value;

    public RpcResponse(T value, System.Text.Json.JsonElement raw)
        : this(() => value, raw)
    {
    }

    public RpcResponse(Func<T> valueFactory, System.Text.Json.JsonElement raw)
    {
        this.value = new(valueFactory);
        this.Raw = raw;
    }

    public T Value => this.value.Value;
    public System.Text.Json.JsonElement Raw { get; }
}
