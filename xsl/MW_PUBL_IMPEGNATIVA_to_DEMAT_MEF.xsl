<?xml version="1.0" encoding="UTF-8"?>
<!-- Prescrizione MW "post" (Publ_Impegnativa con Intestazione e paziente) > RicettaDemat, la ricetta per l'invio al MEF -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes"/>

  <xsl:template match="/">
    <RicettaDemat><xsl:call-template name="ricetta"/></RicettaDemat>
  </xsl:template>

  <xsl:template name="ricetta">
    <xsl:variable name="root" select="/*"/>
    <xsl:variable name="impegnativa" select="$root/Elenco_impegnative/IMPEGNATIVA"/>
    <xsl:variable name="assistito" select="$root/NSP_DETAGGI/ASSISTITO"/>
    <xsl:variable name="inviante" select="$root/Intestazione/MEDICO_INVIANTE/MMG"/>
    <xsl:variable name="intestatario" select="$root/Intestazione/MEDICO_INTESTATARIO/MMG"/>
    <Nre><xsl:value-of select="$impegnativa/demat_iup"/></Nre>
    <CodiceAutenticazione/>
    <CfMedico1><xsl:value-of select="$intestatario/PERSONA/codice_fiscale"/></CfMedico1>
    <CfMedico2>
      <xsl:if test="$inviante/PERSONA/codice_fiscale != $intestatario/PERSONA/codice_fiscale">
        <xsl:value-of select="$inviante/PERSONA/codice_fiscale"/>
      </xsl:if>
    </CfMedico2>
    <CodRegione><xsl:value-of select="$inviante/codice_regione"/></CodRegione>
    <CodASLAo><xsl:value-of select="$inviante/codice_asl"/></CodASLAo>
    <CodStruttura><xsl:value-of select="$inviante/codice_struttura"/></CodStruttura>
    <CodiceAss><xsl:value-of select="$assistito/ANAGRAFICAPZ/CODFISCPZ"/></CodiceAss>
    <CodiceAssNoCript><xsl:value-of select="$assistito/ANAGRAFICAPZ/CODFISCPZ"/></CodiceAssNoCript>
    <CognNome><xsl:value-of select="concat($assistito/COGNOMEPZ, ' ', $assistito/NOMEPZ)"/></CognNome>
    <Indirizzo>
      <xsl:for-each select="$assistito/ANAGRAFICAPZ/RESIDENZAPZ/INDIRIZZOPZ">
        <xsl:value-of select="normalize-space(concat(VIAPZ, ' ', NUMEROPZ, ' ', CAPPZ, ' ', COMPZ))"/>
      </xsl:for-each>
    </Indirizzo>
    <CodAslAssistito><xsl:value-of select="$assistito/ASSISTITO_ASLASSISTENZA/ASLPZ/CODICEASLASSISTENZA"/></CodAslAssistito>
    <TipoPrescrizione><xsl:value-of select="$impegnativa/tipo_impegnativa"/></TipoPrescrizione>
    <TipoRicetta><xsl:value-of select="$impegnativa/tipo_ricetta"/></TipoRicetta>
    <ConcessoSsn><xsl:value-of select="$impegnativa/concesso_ssn"/></ConcessoSsn>
    <Priorita><xsl:value-of select="$impegnativa/urgenza"/></Priorita>
    <CodEsenzione><xsl:value-of select="$impegnativa/ESENZIONE/codice_nazionale_esenzione"/></CodEsenzione>
    <NonEsente><xsl:if test="not($impegnativa/ESENZIONE/codice_nazionale_esenzione)">1</xsl:if></NonEsente>
    <DataCompilazione><xsl:value-of select="$root/DATI/data_compilazione"/></DataCompilazione>
    <DispReg/>
    <ElencoPrescrizioni>
      <xsl:for-each select="$root/Elenco_prescrizioni_accertamenti/PRESCRIZIONE_ACCERTAMENTO | $root/Elenco_prescrizioni_farmaci/PRESCRIZIONE_FARMACO">
        <xsl:variable name="id" select="@io_id_prescrizione"/>
        <Prescrizione>
          <CodProdPrest><xsl:value-of select="codice_nomenclatore_tariffario | codice_minsan"/></CodProdPrest>
          <DescrProdPrest><xsl:value-of select="nome_prescrizione | nome_farmaco_stampato"/></DescrProdPrest>
          <Quantita><xsl:value-of select="$impegnativa/RIGA_IMPEGNATIVA[@io_id_prescrizione = $id]/quantita"/></Quantita>
          <CodNota><xsl:value-of select="nota_cuf_assegnata | nota_accertamento"/></CodNota>
        </Prescrizione>
      </xsl:for-each>
    </ElencoPrescrizioni>
  </xsl:template>
</xsl:stylesheet>
