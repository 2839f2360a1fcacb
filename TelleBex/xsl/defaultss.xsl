<?xml version="1.0" encoding="utf-8"?>
<!-- Shows any xml document as its text in an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>
  <xsl:template match="/">
    <html><body><pre><xsl:apply-templates/></pre></body></html>
  </xsl:template>
  <xsl:template match="*">
    <xsl:text>&lt;</xsl:text><xsl:value-of select="name()"/>
    <xsl:for-each select="@*">
      <xsl:text> </xsl:text><xsl:value-of select="name()"/>="<xsl:value-of select="."/>"</xsl:for-each>
    <xsl:choose>
      <xsl:when test="node()">&gt;<xsl:apply-templates/>&lt;/<xsl:value-of select="name()"/>&gt;</xsl:when>
      <xsl:otherwise> /&gt;</xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
