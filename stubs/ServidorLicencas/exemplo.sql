-- Exemplo que o README carrega no banco: o cliente (cfg) e as rotas dos servidores remotos (gr_pro_com)
-- para SMART e TELECONSULTA no ambiente PRODUCAO do appsettings.json, apontando para o substituto em 127.0.0.1:5090.
delete from cfg;
insert into cfg (cfg_clt_cod_mw20, cfg_pixeonid) values (1, 'CLIENTE-0001');
delete from gr_pro_com;
insert into gr_pro_com (gr_pro_com_id, gr_pro_com_nome, gr_pro_com_tipo, gr_pro_com_client_id, gr_pro_com_sub_key, gr_pro_com_scope,
    gr_pro_com_secret, gr_pro_com_url, gr_pro_com_url_auth, gr_pro_com_url_sync, gr_pro_com_url_release, gr_pro_com_url_status,
    gr_pro_timer_minutos_alerta, gr_pro_com_url_callback, gr_pro_com_url_search)
values (1, 'SMART', 'PRODUCAO', 'cliente-smart', 'chave-smart', 'licencas', 'segredo-smart', 'http://127.0.0.1:5090',
    '/api/v1/auth/token', '/api/v1/license/sync', '/api/v1/license/release', '/api/v1/license/status', 30, '/api/v1/settings/callback', ''),
    (2, 'TELECONSULTA', 'PRODUCAO', 'cliente-teleconsulta', 'chave-teleconsulta', 'licencas', 'segredo-teleconsulta', 'http://127.0.0.1:5090',
    '/api/v1/auth/token', '/api/v1/license/sync', '/api/v1/license/release', '/api/v1/license/status', 15, '/api/v1/settings/callback', '');
