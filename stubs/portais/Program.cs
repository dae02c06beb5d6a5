// Stand-in for the customer portals the robot drives: contaonline.claro.com.br (Claro conta
// online), login.vivo.com.br (Vivo's old business portal) and www.vivo.com.br (Vivo Empresas).
// One Kestrel app on 127.0.0.1:443 serves the three hosts; /etc/hosts points them here and
// stubs/preparar.sh makes the certificate. Accounts and invoices come from dados.json: each login
// is checked, each list holds the account's own invoices and each download is built from the
// account and the invoice chosen (a PDF whose text names both; the conta eletrônica a ZIP).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
string certs = builder.Configuration["certs"] ?? "/etc/ssl/portais";
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(
    X509Certificate2.CreateFromPemFile(Path.Combine(certs, "site.crt"), Path.Combine(certs, "site.key")))));
var app = builder.Build();

var dados = JsonSerializer.Deserialize<Dados>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dados.json")),
    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var sessoes = new ConcurrentDictionary<string, Conta>();

Conta Sessao(HttpContext c) =>
    c.Request.Cookies.TryGetValue("sessao", out var t) && sessoes.TryGetValue(t, out var conta) ? conta : null;

IResult Entra(HttpContext c, Conta conta, string destino)
{
    string token = Guid.NewGuid().ToString();
    sessoes[token] = conta;
    c.Response.Cookies.Append("sessao", token);
    return Results.Redirect(destino);
}

IResult Sai(HttpContext c, string destino)
{
    if (c.Request.Cookies.TryGetValue("sessao", out var t)) sessoes.TryRemove(t, out _);
    c.Response.Cookies.Delete("sessao");
    return Results.Redirect(destino);
}

void Downloads(string caminho, Func<Conta, List<Fatura>> lista) =>
    app.MapGet(caminho, (HttpContext c, int i, string tipo) => Sessao(c) is Conta conta && i >= 0 && i < lista(conta).Count
        ? Arquivo(conta, lista(conta)[i], tipo) : Results.NotFound());

// Claro: login, PDF download page, logout.
IResult ClaroLogin(bool erro) => Pagina($"""
    <h1>Claro conta online</h1>
    <form method="post" action="/webbow/login/login.do">
    <p>Login <input name="userVO.loginCode"></p><p>Senha <input type="password" name="userVO.password"></p>
    <span class="GifButtonPtr" onclick="document.forms[0].submit()">Entrar</span></form>
    {(erro ? "<p id=\"tbMainError\">Login ou senha inválidos.</p>" : "")}
    """);

app.MapGet("/webbow/login/initPJ_oqe.do", () => ClaroLogin(false));
app.MapPost("/webbow/login/login.do", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var conta = dados.Claro.FirstOrDefault(x => x.Login == f["userVO.loginCode"] && x.Senha == f["userVO.password"]);
    return conta == null ? ClaroLogin(true) : Entra(c, conta, "/webbow/downloadPDF/init.do");
});
app.MapGet("/webbow/downloadPDF/init.do", (HttpContext c) => Sessao(c) is Conta conta ? Pagina($"""
    <p>Buscar <input name="busca"></p>
    <form name="downloadPDFForm" method="post" action="/webbow/downloadPDF/download.do"><table>
    <tr><td><input type="image" src="/webbow/images/bot_ok.gif" alt="OK" width="40" height="20"></td>
    <td>Vencimento <select name="billDueDate">{string.Concat(conta.Faturas.Select(f => $"<option>{f.Vencimento}</option>"))}</select></td></tr>
    </table></form>
    <a class="linkSair" href="/webbow/logout.do">Sair</a>
    """) : Results.Redirect("/webbow/login/initPJ_oqe.do"));
app.MapPost("/webbow/downloadPDF/download.do", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var conta = Sessao(c);
    var fatura = conta?.Faturas.FirstOrDefault(x => x.Vencimento == f["billDueDate"]);
    return fatura == null ? Results.NotFound() : Arquivo(conta, fatura, "fatura");
});
app.MapGet("/webbow/logout.do", (HttpContext c) => Sai(c, "/webbow/login/initPJ_oqe.do"));

// Vivo, old portal: login page with the fixo and móvel forms, invoice list, logout.
const string vivoBase = "/loginmarca/appmanager/marca/";

IResult VivoLogin(string documento, string erro) => Pagina($$"""
    <div class="modal_prehome" style="position:fixed;top:0;left:0;width:100%;height:100%;background:#fff">Vivo Empresas</div>
    <p>CNPJ {{documento}}</p>
    <div id="loginPJ_vivo_fixo" onclick="mostra('fixo')">Vivo Fixo</div>
    <div id="loginPJ_vivo_movel" onclick="mostra('movel')">Vivo Móvel</div>
    <form id="fixo" method="post" action="{{vivoBase}}entrar" onsubmit="return confere(this, 'errorFixo')" style="display:{{(erro == "fixo" ? "block" : "none")}}">
    <input type="hidden" name="documento" value="{{documento}}"><input type="hidden" name="tipo" value="fixo">
    Senha <input type="password" id="senha_fixo" name="senha"> <button id="loginFixo">Entrar</button>
    <p id="errorFixo" style="display:{{(erro == "fixo" ? "block" : "none")}}">Login ou senha incorretos.</p></form>
    <form id="movel" method="post" action="{{vivoBase}}entrar" onsubmit="return this.linha.value != '' && confere(this, 'errorMovel')" style="display:{{(erro == "movel" ? "block" : "none")}}">
    <input type="hidden" name="documento" value="{{documento}}"><input type="hidden" name="tipo" value="movel">
    Linha <input id="linha_gestor" name="linha"> Senha <input type="password" id="senha_movel" name="senha"> <button id="loginMovel">Entrar</button>
    <p id="errorMovel" style="display:{{(erro == "movel" ? "block" : "none")}}">Login ou senha incorretos.</p></form>
    <script>function confere(form, erro) {
        var pedido = new XMLHttpRequest();
        pedido.open('POST', '{{vivoBase}}verificar', false);
        pedido.send(new FormData(form));
        if (pedido.responseText == 'ok') return true;
        mostra(erro);
        return false;
    }</script>
    """);

Conta ContaVivo(IFormCollection f) => dados.Vivo.FirstOrDefault(x => Digitos(x.Login) == f["documento"] && x.Senha == f["senha"]
    && x.Linha == (f["tipo"] == "fixo" ? null : Digitos(f["linha"])));

app.MapGet(vivoBase + "publico", (string documento) => VivoLogin(Digitos(documento), null));
// The login is checked as the form is sent, so a refusal shows at once, without leaving the page.
app.MapPost(vivoBase + "verificar", async (HttpContext c) => ContaVivo(await c.Request.ReadFormAsync()) == null ? "recusado" : "ok");
app.MapPost(vivoBase + "entrar", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var conta = ContaVivo(f);
    return conta == null ? VivoLogin(f["documento"], f["tipo"]) : Entra(c, conta, vivoBase + "faturas");
});
app.MapGet(vivoBase + "faturas", (HttpContext c) =>
    Sessao(c) is Conta conta ? Lista(conta.Faturas, vivoBase + "arquivo") : Results.Redirect(vivoBase + "publico"));
Downloads(vivoBase + "arquivo", conta => conta.Faturas);
app.MapGet(vivoBase + "sair", (HttpContext c) => Sai(c, vivoBase + "publico"));

// Vivo Empresas, new portal: landing page, CNPJ step, sign-in, Contas and its Vivo Fixo list.
string[] estados = { "Acre", "Alagoas", "Amapá", "Amazonas", "Bahia", "Ceará", "Distrito Federal", "Espirito Santo",
    "Goiás", "Maranhão", "Mato Grosso", "Mato grosso do sul", "Minas Gerais", "Paraná", "Paraiba", "Pará",
    "Pernambuco", "Piaui", "Rio de Janeiro", "Rio grande do norte", "Rio grande do Sul", "Rondonia", "Roraima",
    "Santa Catarina", "Sergipe", "São Paulo", "Tocantins" };

app.MapGet("/para-empresas", () => Pagina($"""
    <div id="modal" style="position:fixed;top:0;left:0;width:100%;height:100%;background:rgba(0,0,0,.6)">
    <div class="col-xl-6 modal-tela-cheia__right" style="background:#fff;padding:2em"><span title="Fechar" onclick="esconde('modal')">X</span> Ofertas para empresas</div></div>
    <div class="main-menu__city-tip hide-mobile"><a href="#" onclick="mostra('estados');return false">Escolha seu estado</a></div>
    <ul class="search__results__list" id="estados" style="display:none">{string.Concat(estados.Select(e => $"<li><a href=\"#\" onclick=\"esconde('estados');mostra('login');return false\">{e}</a></li>"))}</ul>
    <a id="login" href="#" style="display:none" onclick="mostra('cnpj');return false">Login</a>
    <form id="cnpj" action="/para-empresas/login" style="display:none"><label>CNPJ</label><input name="vivo_login_enterprise_username"><button class="btn-purple">Continuar</button></form>
    """));

IResult VivoEntrar(string cnpj, bool erro) => Pagina($"""
    <h1>Vivo Empresas</h1>
    <form method="post" action="/para-empresas/login"><input type="hidden" name="cnpj" value="{cnpj}">
    <p>E-mail <input id="email" name="email"></p><p>Senha <input type="password" id="password" name="senha"></p>
    <span class="label" onclick="document.forms[0].submit()">Entrar</span></form>
    {(erro ? "<p>E-mail ou senha inválidos.</p>" : "")}
    """);

app.MapGet("/para-empresas/login", (string vivo_login_enterprise_username) => VivoEntrar(Digitos(vivo_login_enterprise_username), false));
app.MapPost("/para-empresas/login", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var conta = dados.VivoEmpresas.FirstOrDefault(x => Digitos(x.Login) == f["cnpj"] && x.Email == f["email"] && x.Senha == f["senha"]);
    return conta == null ? VivoEntrar(f["cnpj"], true) : Entra(c, conta, "/para-empresas/inicio");
});
app.MapGet("/para-empresas/inicio", (HttpContext c) => Sessao(c) == null ? Results.Redirect("/para-empresas")
    : Pagina("<h1>Olá</h1><a href=\"/para-empresas/contas\">Contas</a>"));
app.MapGet("/para-empresas/contas", (HttpContext c) => Sessao(c) is Conta conta ? Pagina($"""
    <div class="dialog" id="aviso" style="position:fixed;top:20%;left:20%;background:#fff;border:1px solid;padding:2em">
    <span class="dialog-close dialog-icon" onclick="esconde('aviso');mostra('confirma')">X</span>
    <p>Download de arquivos</p><p>Os arquivos das contas serão baixados no seu computador.</p></div>
    <div id="confirma" style="display:none"><button class="mve-alert-message-button-confirm" onclick="esconde('confirma')">OK</button></div>
    <a href="/para-empresas/contas/fixo">Vivo Fixo</a>
    <table class="invoice-table__table w-100"><thead><tr><th>Fatura</th><th>Referência</th><th>Vencimento</th><th>Valor</th><th>Situação</th><th>Opções</th></tr></thead>
    <tbody>{string.Concat(conta.Faturas.Select((f, i) => $"""
    <tr><td>{f.Numero}</td><td>{f.Mes}</td><td class="invoice-table__td--payment-date"><div>{f.Vencimento}</div></td><td>{f.Valor}</td><td>{f.Situacao}</td>
    <td onclick="mostra('opcoes{i}')"><div><div><div><div><span>Baixar</span></div></div></div></div>
    <ul id="opcoes{i}" style="display:none">{string.Concat(new[] { ("boleto", "Boleto"), ("detalhada", "Conta Detalhada"), ("conta_eletronica", "Conta eletrônica") }
        .Select(o => $"<li><a href=\"/para-empresas/contas/arquivo?i={i}&tipo={o.Item1}\" onclick=\"event.stopPropagation();esconde('opcoes{i}')\">{o.Item2}</a></li>"))}</ul></td></tr>
    """))}</tbody></table>
    """) : Results.Redirect("/para-empresas"));
Downloads("/para-empresas/contas/arquivo", conta => conta.Faturas);
app.MapGet("/para-empresas/contas/fixo", (HttpContext c) =>
    Sessao(c) is Conta conta ? Lista(conta.Fixo, "/para-empresas/contas/fixo/arquivo") : Results.Redirect("/para-empresas"));
Downloads("/para-empresas/contas/fixo/arquivo", conta => conta.Fixo);

app.Run();

// The old portal's invoice list: a row per invoice, then its hidden menu of download icons.
static IResult Lista(List<Fatura> faturas, string download) => Pagina($$"""
    <table><tr><th>Mês</th><th>Vencimento</th><th>Situação</th><th>Valor</th><th>Opções</th></tr>
    {{string.Concat(faturas.Select((f, i) => $"""
    <tr id="linhaA{i}"><td>{f.Mes}</td><td>{f.Vencimento}</td><td>{f.Situacao}</td><td>{f.Valor}</td><td><a class="icone" href="javascript:showMenu('{i}')"></a></td></tr>
    <tr id="menu{i}" style="display:none"><td colspan="5"><a id="downloadFatura{i}" class="icone" href="{download}?i={i}&tipo=fatura" onclick="esconde('menu{i}')"></a>
    <a id="downloadContaEletronica{i}" class="icone" href="{download}?i={i}&tipo=conta_eletronica" onclick="esconde('menu{i}')"></a></td></tr>
    """))}}</table>
    <p><a href="javascript:doLogoutNewNav()">Sair</a></p>
    <style>.icone{display:inline-block;width:16px;height:16px;background:#609}</style>
    <script>function showMenu(i){document.getElementById('menu'+i).style.display='table-row'}
    function doLogoutNewNav(){location='/loginmarca/appmanager/marca/sair'}</script>
    """);

static IResult Pagina(string corpo) => Results.Content($$"""
    <!DOCTYPE html><html><head><meta charset="utf-8"><title>Portal</title></head><body>{{corpo}}
    <script>function mostra(id){document.getElementById(id).style.display='block'}
    function esconde(id){document.getElementById(id).style.display='none'}</script></body></html>
    """, "text/html; charset=utf-8");

static string Digitos(string texto) => new string((texto ?? "").Where(char.IsDigit).ToArray());

// A one-page PDF whose text names the account and the invoice; the conta eletrônica is that PDF
// stored in a ZIP. An invoice with an atraso (seconds) is a slow download: its first bytes, then
// the rest after that wait.
static IResult Arquivo(Conta conta, Fatura fatura, string tipo)
{
    string nome = $"{tipo}_{Digitos(conta.Login)}_{fatura.Numero ?? fatura.Vencimento.Replace('/', '-')}";
    byte[] pdf = Pdf($"{tipo} - conta {conta.Login} - vencimento {fatura.Vencimento}{(fatura.Numero == null ? "" : " - fatura " + fatura.Numero)}");
    if (tipo != "conta_eletronica")
    {
        return Enviar(pdf, "application/pdf", nome + ".pdf", fatura.Atraso);
    }
    var zip = new MemoryStream();
    using (var arquivo = new ZipArchive(zip, ZipArchiveMode.Create, true))
    using (var entrada = arquivo.CreateEntry(nome + ".pdf", CompressionLevel.NoCompression).Open())
    {
        entrada.Write(pdf);
    }
    return Enviar(zip.ToArray(), "application/zip", nome + ".zip", fatura.Atraso);
}

static IResult Enviar(byte[] dados, string tipo, string nome, int atraso) => atraso == 0 ? Results.File(dados, tipo, nome)
    : Results.Stream(async saida =>
    {
        await saida.WriteAsync(dados.AsMemory(0, 10));
        await saida.FlushAsync();
        await Task.Delay(TimeSpan.FromSeconds(atraso));
        await saida.WriteAsync(dados.AsMemory(10));
    }, tipo, nome);

static byte[] Pdf(string texto)
{
    string conteudo = $"BT /F1 12 Tf 40 800 Td ({texto.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET";
    string[] objetos =
    {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
        $"<< /Length {Encoding.Latin1.GetByteCount(conteudo)} >>\nstream\n{conteudo}\nendstream",
    };
    var pdf = new StringBuilder("%PDF-1.4\n");
    var posicoes = new List<int>();
    for (int i = 0; i < objetos.Length; i++)
    {
        posicoes.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
        pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
    }
    int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
    pdf.Append($"xref\n0 {objetos.Length + 1}\n0000000000 65535 f \n");
    posicoes.ForEach(p => pdf.Append($"{p:D10} 00000 n \n"));
    pdf.Append($"trailer\n<< /Size {objetos.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
    return Encoding.Latin1.GetBytes(pdf.ToString());
}

class Dados
{
    public List<Conta> Claro { get; set; }
    public List<Conta> Vivo { get; set; }
    public List<Conta> VivoEmpresas { get; set; }
}

class Conta
{
    public string Login { get; set; }
    public string Senha { get; set; }
    public string Linha { get; set; }
    public string Email { get; set; }
    public List<Fatura> Faturas { get; set; }
    public List<Fatura> Fixo { get; set; }
}

class Fatura
{
    public string Numero { get; set; }
    public string Mes { get; set; }
    public string Vencimento { get; set; }
    public string Situacao { get; set; }
    public string Valor { get; set; }
    public int Atraso { get; set; }
}
