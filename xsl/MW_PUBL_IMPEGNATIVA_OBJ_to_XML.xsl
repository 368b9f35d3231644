<?xml version="1.0" encoding="UTF-8"?>
<!-- PrescriptionData (serializzata con XmlSerializer) > documento MW Publ_Impegnativa -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes"/>
  <xsl:variable name="upper" select="'ABCDEFGHIJKLMNOPQRSTUVWXYZ'"/>
  <xsl:variable name="lower" select="'abcdefghijklmnopqrstuvwxyz'"/>

  <xsl:template match="/PrescriptionData">
    <Publ_Impegnativa>
      <DATI>
        <descrizione_catalogo><xsl:value-of select="CatalogoNome"/></descrizione_catalogo>
        <versione_catalogo><xsl:value-of select="CatalogoVersione"/></versione_catalogo>
        <data_compilazione><xsl:value-of select="DataCompilazione"/></data_compilazione>
      </DATI>
      <xsl:for-each select="Impegnativa">
        <Elenco_impegnative>
          <IMPEGNATIVA id_aggiuntivo="{Attribute_id_aggiuntivo}">
            <xsl:apply-templates select="*[not(*) and not(starts-with(name(), 'Attribute_'))]"/>
            <xsl:for-each select="Esenzione">
              <ESENZIONE><xsl:apply-templates select="*"/></ESENZIONE>
            </xsl:for-each>
            <xsl:for-each select="Accertamenti/AccertamentoDemat">
              <RIGA_IMPEGNATIVA io_id_prescrizione="A{position()}">
                <quantita><xsl:value-of select="Quantita_da_riga_impegnativa"/></quantita>
              </RIGA_IMPEGNATIVA>
            </xsl:for-each>
            <xsl:for-each select="Farmaci/FarmacoDemat">
              <RIGA_IMPEGNATIVA io_id_prescrizione="F{position()}">
                <quantita><xsl:value-of select="Quantita_da_riga_impegnativa"/></quantita>
              </RIGA_IMPEGNATIVA>
            </xsl:for-each>
          </IMPEGNATIVA>
        </Elenco_impegnative>
        <Elenco_prescrizioni_accertamenti>
          <xsl:for-each select="Accertamenti/AccertamentoDemat">
            <PRESCRIZIONE_ACCERTAMENTO io_id_prescrizione="A{position()}" io_id_problema="{Attribute_io_id_problema}">
              <xsl:apply-templates select="*[not(starts-with(name(), 'Attribute_')) and not(name() = 'Quantita_da_riga_impegnativa')]"/>
            </PRESCRIZIONE_ACCERTAMENTO>
          </xsl:for-each>
        </Elenco_prescrizioni_accertamenti>
        <Elenco_prescrizioni_farmaci>
          <xsl:for-each select="Farmaci/FarmacoDemat">
            <PRESCRIZIONE_FARMACO io_id_prescrizione="F{position()}" io_id_problema="{Attribute_io_id_problema}">
              <xsl:apply-templates select="*[not(starts-with(name(), 'Attribute_')) and not(name() = 'Quantita_da_riga_impegnativa')]"/>
            </PRESCRIZIONE_FARMACO>
          </xsl:for-each>
        </Elenco_prescrizioni_farmaci>
      </xsl:for-each>
      <Elenco_esenzioni>
        <xsl:for-each select="Esenzioni/Exemption">
          <ESENZIONE><xsl:apply-templates select="*"/></ESENZIONE>
        </xsl:for-each>
      </Elenco_esenzioni>
      <Elenco_problemi>
        <xsl:for-each select="Problemi/ProblemaDemat">
          <PROBLEMA io_id_problema="{Attribute_io_id_problema}">
            <xsl:apply-templates select="*[not(starts-with(name(), 'Attribute_'))]"/>
          </PROBLEMA>
        </xsl:for-each>
      </Elenco_problemi>
      <Elenco_autorizzazioni>
        <xsl:for-each select="Consensi/ConsensoDemat">
          <AUTORIZZAZIONE_PRIVACY><xsl:apply-templates select="*"/></AUTORIZZAZIONE_PRIVACY>
        </xsl:for-each>
      </Elenco_autorizzazioni>
    </Publ_Impegnativa>
  </xsl:template>

  <!-- Codice prescrizione: nodo con i suoi figli -->
  <xsl:template match="Codice_prescrizione">
    <CODICE_PRESCRIZIONE><xsl:apply-templates select="*"/></CODICE_PRESCRIZIONE>
  </xsl:template>

  <!-- Campo semplice: stesso nome in minuscolo -->
  <xsl:template match="*[not(*)]">
    <xsl:element name="{translate(name(), $upper, $lower)}"><xsl:value-of select="."/></xsl:element>
  </xsl:template>

  <!-- Altri gruppi (allergeni, trasporto, campi aggiuntivi): nome in minuscolo con i figli -->
  <xsl:template match="*">
    <xsl:element name="{translate(name(), $upper, $lower)}"><xsl:apply-templates select="*"/></xsl:element>
  </xsl:template>
</xsl:stylesheet>
