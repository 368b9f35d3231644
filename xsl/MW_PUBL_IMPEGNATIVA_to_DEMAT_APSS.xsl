<?xml version="1.0" encoding="UTF-8"?>
<!-- Prescrizione MW "post" > ricetta per APSS (Trento): la ricetta MEF con il prelievo domiciliare -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="MW_PUBL_IMPEGNATIVA_to_DEMAT_MEF.xsl"/>

  <xsl:template match="/">
    <RicettaDemat>
      <xsl:call-template name="ricetta"/>
      <PrelievoDomiciliare><xsl:value-of select="/*/Elenco_impegnative/IMPEGNATIVA/prelievo_domiciliare"/></PrelievoDomiciliare>
    </RicettaDemat>
  </xsl:template>
</xsl:stylesheet>
