<?xml version="1.0" encoding="UTF-8"?>
<!-- RicettaDemat (con i nodi che aggiunge il promemoria) > promemoria per l'assistito in XSL-FO -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
  <xsl:output method="xml" indent="yes"/>

  <xsl:template match="/RicettaDemat">
    <fo:root>
      <fo:layout-master-set>
        <fo:simple-page-master master-name="A5" page-height="14.8cm" page-width="21cm" margin="1cm">
          <fo:region-body/>
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="A5">
        <fo:flow flow-name="xsl-region-body" font-family="Helvetica" font-size="10pt">
          <fo:block font-size="14pt" font-weight="bold" space-after="4mm">PROMEMORIA PER L'ASSISTITO - RICETTA ELETTRONICA</fo:block>
          <fo:block>NRE: <xsl:value-of select="Nre"/></fo:block>
          <fo:block>Codice di autenticazione: <xsl:value-of select="CodiceAutenticazione"/></fo:block>
          <fo:block>Assistito: <xsl:value-of select="CognNome"/> - <xsl:value-of select="CodiceAssNoCript"/></fo:block>
          <fo:block>Indirizzo: <xsl:value-of select="Indirizzo"/></fo:block>
          <fo:block>Esenzione: <xsl:value-of select="CodEsenzione"/><xsl:if test="NonEsente = '1'">non esente</xsl:if> - Priorità: <xsl:value-of select="Priorita"/></fo:block>
          <fo:block space-before="4mm" font-weight="bold">Prescrizione</fo:block>
          <xsl:for-each select="ElencoPrescrizioni/*">
            <fo:block><xsl:value-of select="Quantita"/> x <xsl:value-of select="CodProdPrest"/> - <xsl:value-of select="DescrProdPrest"/></fo:block>
          </xsl:for-each>
          <xsl:if test="string(DispReg)"><fo:block space-before="4mm">Disposizioni regionali: <xsl:value-of select="DispReg"/></fo:block></xsl:if>
          <xsl:if test="string(RegionalInformation)"><fo:block><xsl:value-of select="RegionalInformation"/></fo:block></xsl:if>
          <xsl:if test="string(ComunicationForMemo)"><fo:block><xsl:value-of select="ComunicationForMemo"/></fo:block></xsl:if>
          <fo:block space-before="6mm">Medico: <xsl:value-of select="Nominativo"/> - <xsl:value-of select="CF_MEDICO_3of9"/></fo:block>
          <fo:block>Data: <xsl:value-of select="substring(DataCompilazione, 1, 10)"/></fo:block>
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>
</xsl:stylesheet>
