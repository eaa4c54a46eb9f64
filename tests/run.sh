#!/usr/bin/env bash
# Builds XslTransCmd and runs the built exe under mono on small files in a temporary folder.
cd "$(dirname "$0")/.." && dotnet build src/XslTransCmd -c Release -v q -nologo || exit 1
exe=$PWD/src/XslTransCmd/bin/Release/net48/XslTransCmd.exe
t=$(mktemp -d) && cd "$t" && mkdir xsl
passed=0 failed=0

# check NAME RC OUTFILE EXPECTED [ARGS...]: the exit code must be RC, and OUTFILE must hold EXPECTED,
# or, with OUTFILE -, a line of stdout must begin with EXPECTED
check() {
  local name=$1 rc=$2 file=$3 want=$4 ok; shift 4
  mono "$exe" "$@" > stdout; local got=$?
  if [ "$file" = - ]; then [[ $'\n'$(cat stdout) == *$'\n'"$want"* ]]; else [ "$(cat "$file")" = "$want" ]; fi && ok=1
  if [ "$got" = "$rc" ] && [ "$ok" ]; then
    passed=$((passed + 1))
  else
    failed=$((failed + 1)); echo "FAIL $name (exit $got)"; cat stdout; [ "$file" = - ] || cat "$file"; echo
  fi
}

printf '<r><a>caf\xc3\xa9</a></r>' > in.xml
printf '<d>data</d>' > xsl/data.xml
cat > xsl/base.xsl <<'X'
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"><xsl:include href="inc/data.xsl"/></xsl:stylesheet>
X
mkdir xsl/inc && cat > xsl/inc/data.xsl <<'X'
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template name="data"><d><xsl:value-of select="document('../data.xml')/d"/></d></xsl:template>
</xsl:stylesheet>
X
cat > xsl/main.xsl <<'X'
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="base.xsl"/>
  <xsl:param name="x"/><xsl:param name="y"/>
  <xsl:template match="/"><out><a><xsl:value-of select="r/a"/></a><p><xsl:value-of select="concat($x, $y)"/></p><xsl:call-template name="data"/></out></xsl:template>
</xsl:stylesheet>
X
echo '<xsl:stylesheet' > broken.xsl

# jobs
check transform 0 out.xml $'\xef\xbb\xbf<out>\n  <a>caf\xc3\xa9</a>\n  <p></p>\n  <d>data</d>\n</out>' -i in.xml -x xsl/main.xsl -o out.xml
check parameters 0 out.xml $'\xef\xbb\xbf<out>\n  <a>caf\xc3\xa9</a>\n  <p>12</p>\n  <d>data</d>\n</out>' -input in.xml -xslt xsl/main.xsl -output out.xml -p x=1 -parameter y=2
check ascii 0 out.xml $'<out>\n  <a>caf&#xE9;</a>\n  <p></p>\n  <d>data</d>\n</out>' -i in.xml -x xsl/main.xsl -o out.xml -encoding ASCII
check help 0 - 'Usage: xsltranscmd parameters [options]' -i in.xml -h

# wrong calls
check no-input 1 - 'Error: Missing parameter -input' -x xsl/main.xsl -o out.xml
check no-xslt 1 - 'Error: Missing parameter -xslt' -i in.xml -o out.xml
check no-output 1 - $'Error: Missing parameter -output\n\nXslTransCmd, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null\n\nUsage: xsltranscmd' -i in.xml -x xsl/main.xsl
check unknown-option 1 - 'Error: Wrong parameter or option: -q' -q
check bad-encoding 1 - 'Error: Option -e: not supported encoding selected' -e UTF16
check bad-parameter 1 - 'Error: XSLT parameter could not be parsed: a=b=c' -p a=b=c
check missing-file 1 - 'Error: Could not find file' -i none.xml -x xsl/main.xsl -o out.xml
check broken-xslt 1 - 'Error: ' -i in.xml -x broken.xsl -o out.xml

rm -rf "$t"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
