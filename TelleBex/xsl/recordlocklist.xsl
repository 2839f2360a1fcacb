<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>
  <xsl:template match="/recordLocks">
    <html>
      <head><title>Record locks</title></head>
      <body>
        <h3>Record locks in <xsl:value-of select="@folder"/></h3>
        <table border="1" cellpadding="3">
          <tr><th>Database</th><th>Priref</th><th>Process / user id</th><th>Lock time</th></tr>
          <xsl:for-each select="recordLock">
            <tr>
              <td><xsl:value-of select="@database"/></td>
              <td><xsl:value-of select="@priref"/></td>
              <td><xsl:value-of select="@processId"/></td>
              <td><xsl:value-of select="@lockTime"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
