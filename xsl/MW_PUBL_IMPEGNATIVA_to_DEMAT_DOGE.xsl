<?xml version="1.0" encoding="UTF-8"?>
<!-- Prescrizione MW "post" > InvioPrescrittoRichiesta per il servizio regionale del Veneto: i campi della ricetta MEF -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="MW_PUBL_IMPEGNATIVA_to_DEMAT_MEF.xsl"/>

  <xsl:template match="/">
    <InvioPrescrittoRichiesta><xsl:call-template name="ricetta"/></InvioPrescrittoRichiesta>
  </xsl:template>
</xsl:stylesheet>
