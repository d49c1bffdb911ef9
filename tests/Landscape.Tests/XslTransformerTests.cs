using Tools;
using Xunit;

namespace Landscape.Tests
{
    public class XslTransformerTests
    {
        [Fact]
        public void TransformsXmlWithAnXslSheet()
        {
            const string xml = "<scheme><unit rent='100'/><unit rent='250'/></scheme>";
            const string xsl = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:output method='text'/>
  <xsl:template match='/scheme'>units=<xsl:value-of select='count(unit)'/>;rent=<xsl:value-of select='sum(unit/@rent)'/></xsl:template>
</xsl:stylesheet>";
            Assert.Equal("units=2;rent=350", XslTransformer.Transform(xml, xsl));
        }
    }
}
