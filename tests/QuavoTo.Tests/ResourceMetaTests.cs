using System.Collections.Generic;
using QuavoTo;
using Xunit;

public class ResourceMetaTests
{
    class MetaProvider : ResourceMeta.Provider
    {
        public ResourceMeta GetMeta(string name)
        {
            return name == "bg" ? new ResourceMeta(new Dictionary<string, string> { { "fps", "12" }, { "loop", "true" } }) : null;
        }
    }

    [Fact]
    public void MetaComesFromTheProviderWithDefaultsForMissingKeys()
    {
        ResourceMeta.SetProvider(new MetaProvider());
        var meta = ResourceMeta.GetMeta("bg");
        Assert.Equal(12, meta.GetInt("fps"));
        Assert.True(meta.GetBool("loop"));
        Assert.Equal(0.5f, meta.GetFloat("scale", 0.5f));
        Assert.Null(ResourceMeta.GetMeta("other"));
    }
}
