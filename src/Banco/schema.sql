-- Tabelas do banco do cliente que o serviço lê e grava (PostgreSQL).
-- Colunas criptografadas guardam texto Base64.
create table if not exists cfg (
    cfg_clt_cod_mw20 integer not null,
    cfg_pixeonid varchar(100) not null,
    cfg_desabilitado char(1) not null default 'N'
);

create table if not exists gr_pro_com (
    gr_pro_com_id integer primary key,
    gr_pro_com_nome varchar(50) not null,
    gr_pro_com_tipo varchar(50) not null,
    gr_pro_com_client_id varchar(200),
    gr_pro_com_sub_key varchar(200),
    gr_pro_com_scope varchar(200),
    gr_pro_com_secret varchar(200),
    gr_pro_com_url varchar(500),
    gr_pro_com_url_auth varchar(500),
    gr_pro_com_url_sync varchar(500),
    gr_pro_com_url_release varchar(500),
    gr_pro_com_url_status varchar(500),
    gr_pro_timer_minutos_alerta integer not null default 0,
    gr_pro_com_url_callback varchar(500),
    gr_pro_com_url_search varchar(500)
);

create table if not exists gr_pro (
    gr_pro_id integer primary key,
    gr_pro_pixeonid varchar(100),
    gr_pro_nome varchar(50),
    gr_pro_cod text,
    gr_pro_vm text,
    gr_pro_pct text,
    gr_pro_cmt text,
    gr_pro_bm text,
    gr_pro_lem text,
    gr_pro_pm text,
    gr_pro_duc text,
    gr_pro_dus text,
    gr_pro_st text,
    gr_pro_timer_minutos_alerta text,
    gr_pro_key text,
    gr_pro_last text,
    gr_pro_licenca text,
    gr_pro_acess_token text,
    gr_pro_acess_expires text
);

create table if not exists gr_mod (
    gr_mod_id integer primary key,
    gr_mod_gr_pro_id integer not null,
    gr_mod_nome text,
    gr_mod_ver text,
    gr_mod_key text,
    gr_mod_last text
);

create table if not exists gr_int (
    gr_int_id integer primary key,
    gr_int_gr_pro_id integer not null,
    gr_int_nome text,
    gr_int_key text,
    gr_int_last text
);

create table if not exists gr_api_ses (
    gr_api_ses_id integer primary key,
    gr_api_ses_correlationid varchar(100),
    gr_api_ses_pixeonid varchar(100),
    gr_api_ses_host varchar(200),
    gr_api_ses_identifier varchar(200),
    gr_api_ses_login varchar(200),
    gr_api_ses_network_login varchar(200),
    gr_api_ses_gr_pro_id integer,
    gr_api_ses_pro_versao varchar(50),
    gr_api_ses_data_registro timestamp,
    gr_api_ses_acao char(1),
    gr_api_ses_sincronizada char(1) not null default 'N'
);

create table if not exists gr_api_ses_mod (
    gr_api_ses_id integer not null,
    gr_api_ses_mod_gr_mod_id integer not null,
    gr_api_ses_mod_versao varchar(50)
);

create table if not exists gr_obj (
    gr_obj_nome varchar(200) primary key,
    gr_obj_v varchar(50),
    gr_obj_path varchar(500),
    gr_obj_key text,
    gr_obj_last text,
    gr_obj_sha256 varchar(64),
    gr_obj_obj bytea
);

create table if not exists err (
    err_seq integer primary key,
    err_numero integer,
    err_mensagem varchar(500),
    err_dthr timestamp,
    err_aplic varchar(100),
    err_usr_smart varchar(100),
    err_computador varchar(100),
    err_versao varchar(50),
    err_msg_longa text
);

create table if not exists ini (
    ini_ing_cod varchar(100) not null,
    ini_cod varchar(100) not null,
    ini_valor varchar(1000)
);
