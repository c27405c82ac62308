<?xml version="1.0" encoding="utf-8"?>
<!-- XML log filter: shows a translator's XML progress file as a page of its reports. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/progress">
    <html>
      <body style="font-family:sans-serif;font-size:12px">
        <h3><xsl:value-of select="@translator"/> (activity <xsl:value-of select="@activity"/>)</h3>
        <table>
          <xsl:for-each select="*">
            <tr>
              <td><xsl:value-of select="name()"/></td>
              <td><xsl:value-of select="."/><xsl:value-of select="@percent"/><xsl:value-of select="@file"/></td>
              <td><xsl:value-of select="@result"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
